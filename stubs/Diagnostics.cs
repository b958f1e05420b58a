// Stand-in for the Renrivan platform: its tracing helpers.
using System.Diagnostics;

namespace FendaVia.Renrivan.Common.Diagnostics;

public static class TraceSourceExtensions
{
    /// <summary>
    /// Creates the trace source of a type. Warnings and errors are written to standard error.
    /// </summary>
    public static TraceSource Create<T>()
    {
        TraceSource traceSource = new(typeof(T).Name, SourceLevels.Warning);
        traceSource.Listeners.Add(new ConsoleTraceListener(useErrorStream: true));
        return traceSource;
    }

    // A message without arguments is written as it is: it may hold braces.
    public static void TraceVerbose(this TraceSource traceSource, string message) =>
        traceSource.TraceEvent(TraceEventType.Verbose, 0, message);

    public static void TraceVerbose(this TraceSource traceSource, string format, params object?[] args) =>
        traceSource.TraceEvent(TraceEventType.Verbose, 0, format, args);

    public static void TraceWarning(this TraceSource traceSource, string message) =>
        traceSource.TraceEvent(TraceEventType.Warning, 0, message);

    public static void TraceWarning(this TraceSource traceSource, string format, params object?[] args) =>
        traceSource.TraceEvent(TraceEventType.Warning, 0, format, args);

    public static void TraceError(this TraceSource traceSource, string message) =>
        traceSource.TraceEvent(TraceEventType.Error, 0, message);

    public static void TraceError(this TraceSource traceSource, string format, params object?[] args) =>
        traceSource.TraceEvent(TraceEventType.Error, 0, format, args);

    public static void TraceException(this TraceSource traceSource, Exception exception, string message) =>
        traceSource.TraceEvent(TraceEventType.Error, 0, $"{message} [{exception.GetType().Name}]");
}
