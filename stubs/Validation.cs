// Stand-in for the Renrivan platform: argument checks.
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Renrivan.Common.Validation;

public static class ValidationHelper
{
    public static void IsNotNull<T>([NotNull] T? value, string? name = null)
    {
        if (value is null)
        {
            throw new ArgumentNullException(name);
        }
    }

    public static void IsNotNullOrWhiteSpace([NotNull] string? value, string? name = null)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException("The value must not be null, empty or white space.", name);
        }
    }

    public static void IsUtcDateTime(DateTime value, string? name = null)
    {
        if (value.Kind != DateTimeKind.Utc)
        {
            throw new ArgumentException("The date must be of kind Utc.", name);
        }
    }

    /// <summary>
    /// Checks that a value is not below a bound: a value equal to the bound passes.
    /// </summary>
    public static void IsGreaterThan<T>(T value, T bound, string? name = null) where T : IComparable<T>
    {
        if (value.CompareTo(bound) < 0)
        {
            throw new ArgumentOutOfRangeException(name, value, $"The value must not be below {bound}.");
        }
    }
}
