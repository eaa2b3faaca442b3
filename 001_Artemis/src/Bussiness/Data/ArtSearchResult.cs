namespace Artemis.Bussiness.Data
{
    public class ArtSearchResult<T>
    {
    }
}
