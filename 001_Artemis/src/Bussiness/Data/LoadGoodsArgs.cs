/*
 * An argument type for loading goods; it declares no members.
 */
namespace Artemis.Bussiness.Data
{
    public class LoadGoodsArgs
    {
    }
}
