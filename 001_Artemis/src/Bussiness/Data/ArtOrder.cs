namespace Artemis.Bussiness.Data
{
    public class ArtOrder
    {
    }
}
