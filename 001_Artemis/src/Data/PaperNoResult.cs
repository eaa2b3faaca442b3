namespace Artemis.Data
{
    public class PaperNoResult
    {
    }
}
