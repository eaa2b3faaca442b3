/*
 * Wraps a call's result with an error number, a message and a TraceEventType severity. IsOk counts
 * only Information and Verbose as success, so a Warning already counts as failure.
 */
using System.Diagnostics;

namespace Artemis.App.Models;

public class TaskResultModel<T>
{
    public T Response { get; set; }
    public int ErrorNo = 0;
    public string Message = string.Empty;
    public TraceEventType ErrorType = TraceEventType.Information;
    // returns true when response value is null
    public bool IsRetObject() => Response == null;

    public bool IsOk()
        => ErrorType == TraceEventType.Information || ErrorType == TraceEventType.Verbose;
}
