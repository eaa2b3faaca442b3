namespace Artemis.Bussiness.Data
{
    public class ArtReceipt
    {
    }
}
