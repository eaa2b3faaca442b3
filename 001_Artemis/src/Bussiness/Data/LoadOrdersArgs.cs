/*
 * An argument type for loading orders; it declares no members.
 */
namespace Artemis.Bussiness.Data
{
    public class LoadOrdersArgs
    {
    }
}
