/*
 * An empty generic class with no members, carrying only its type parameter.
 */
namespace Artemis.Shared.Api
{
    public class QuedActiveJob<T>
    {
    }
}
