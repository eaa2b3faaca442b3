// Stand-in for Windows.Management.Deployment.AddPackageOptions (options of an MSIX package install).
namespace Windows.Management.Deployment;

public sealed class AddPackageOptions
{
    public bool DeferRegistrationWhenPackagesAreInUse { get; set; }
}
