namespace Artemis.Shared.Data
{
    public class GoodsItem
    {
    }
}
