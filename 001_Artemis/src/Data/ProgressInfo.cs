namespace Artemis.Data
{
    public class ProgressInfo
    {
    }
}
