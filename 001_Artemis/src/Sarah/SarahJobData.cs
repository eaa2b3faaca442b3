/*
 * Declares the SarahJobData class in the Sarah namespace; it has no members.
 */
namespace Sarah
{
    public class SarahJobData
    {
    }
}
