/*
 * An empty interface with no members to implement.
 */
namespace Artemis.Shared
{
    public interface IPaperCounterKind
    {
    }
}
