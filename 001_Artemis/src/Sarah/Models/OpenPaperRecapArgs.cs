/*
 * Declares OpenPaperRecapArgs in Sarah.Models, a class with no members or data.
 */
namespace Sarah.Models
{
    public class OpenPaperRecapArgs
    {
    }
}
