/*
 * An argument type for loading fin papers; it declares no members.
 */
namespace Artemis.Bussiness.Data
{
    public class LoadFinPapersArgs
    {
    }
}
