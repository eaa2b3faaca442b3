/*
 * Declares a message class that has no members and carries no data.
 */
namespace Artemis.MessagesModels
{
    public class EntityChangeMessage
    {
    }
}
