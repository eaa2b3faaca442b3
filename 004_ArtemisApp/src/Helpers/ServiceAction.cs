/*
 * The two commands a service can be given; Start is the default value 0.
 */
namespace Artemis.App.Helpers;

public enum ServiceAction
{
    Start,
    Stop,
}
