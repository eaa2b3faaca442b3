/*
 * Wraps a list of results; Items starts as an empty list.
 */
namespace Artemis.Bussiness.Data
{
    public class ArtSearchResult<T>
    {
        public List<T> Items { get; set; } = new();
    }
}
