namespace Artemis.MessagesModels
{
    /// <summary>
    /// A request to run a sync job now; Force runs it even when it ran a moment ago.
    /// </summary>
    public class RunJobSyncMessage
    {
        public RunJobSyncMessage(RunJobTypeEnum runJobType, bool force)
        {
            RunJobType = runJobType;
            Force = force;
        }

        public RunJobTypeEnum RunJobType { get; }
        public bool Force { get; }
    }
}
