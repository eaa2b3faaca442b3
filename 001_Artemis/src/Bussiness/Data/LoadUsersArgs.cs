namespace Artemis.Bussiness.Data
{
    public class LoadUsersArgs
    {
    }
}
