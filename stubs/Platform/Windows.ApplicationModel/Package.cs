// Stand-in for Windows.ApplicationModel.Package (MSIX package identity of the running app).
namespace Windows.ApplicationModel;

public sealed class Package
{
    Package()
    {
    }

    /// <summary>
    /// Like the real API for a process without package identity: this machine runs no MSIX
    /// packages, so asking for the current package throws.
    /// </summary>
    public static Package Current
        => throw new InvalidOperationException("The process has no package identity (no MSIX packaging on this machine).");

    public PackageId Id { get; private set; }
}
