namespace Artemis.Shared.Data
{
    public class User
    {
    }
}
