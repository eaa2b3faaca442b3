/*
 * Declares the SarahJob class in the Sarah namespace; it has no members.
 */
namespace Sarah
{
    public class SarahJob
    {
    }
}
