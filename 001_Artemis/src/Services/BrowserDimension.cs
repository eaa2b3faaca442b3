/*
 * Declares the BrowserDimension class in Artemis.Services; it has no members or data.
 */
namespace Artemis.Services
{
    public class BrowserDimension
    {
    }
}
