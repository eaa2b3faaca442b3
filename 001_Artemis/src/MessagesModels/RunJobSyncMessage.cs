namespace Artemis.MessagesModels
{
    public class RunJobSyncMessage
    {
    }
}
