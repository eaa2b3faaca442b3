/*
 * Declares the Bill class in the Sarah namespace; it has no members.
 */
namespace Sarah
{
    public class Bill
    {
    }
}
