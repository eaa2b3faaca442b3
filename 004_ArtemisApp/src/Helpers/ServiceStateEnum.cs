/*
 * Whether a service is running; Stoped, value 0, is the default state.
 */
namespace Artemis.App.Helpers;

public enum ServiceStateEnum
{
    Stoped,
    Started,
}
