// Stand-in for the Renrivan platform: common helpers.
namespace FendaVia.Renrivan.Common;

public static class DateTimeHelper
{
    public static DateTime UtcNowInSeconds => TruncateToSeconds(DateTime.UtcNow);

    public static DateTime UtcMaxValueInSeconds { get; } = DateTime.SpecifyKind(TruncateToSeconds(DateTime.MaxValue), DateTimeKind.Utc);

    public static DateTime RoundToSeconds(DateTime value) =>
        TruncateToSeconds(value.AddTicks(TimeSpan.TicksPerSecond / 2));

    private static DateTime TruncateToSeconds(DateTime value) =>
        new(value.Ticks - value.Ticks % TimeSpan.TicksPerSecond, value.Kind);
}

public static class AsyncHelper
{
    public static T RunSynchronously<T>(Func<Task<T>> function) => Task.Run(function).GetAwaiter().GetResult();
}

public static class EnumerableExtensions
{
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (T item in source)
        {
            action(item);
        }
    }
}
