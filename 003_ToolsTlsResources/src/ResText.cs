/*
 * Declares the public class ResText, which has no members, in this namespace.
 */
namespace Tools.TlsResources;

public class ResText
{
}
