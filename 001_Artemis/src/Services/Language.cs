namespace Artemis.Services
{
    public class Language
    {
    }
}
