/*
 * States a job run can show; None, value 0, is what a new JobDetailState holds.
 */
namespace Artemis.App.Helpers;

public enum JobStateEnum
{
    None,
    Running,
    Vetoed,
    Completed,
    Faulted,
    Error,
}
