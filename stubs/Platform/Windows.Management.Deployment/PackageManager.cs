// Stand-in for Windows.Management.Deployment.PackageManager (installs MSIX packages).
namespace Windows.Management.Deployment;

/// <summary>
/// This machine has no MSIX deployment service, so every install ends as a failed deployment
/// whose ErrorText says so and whose ExtendedErrorCode carries the error's HRESULT.
/// </summary>
public class PackageManager
{
    public Task<DeploymentResult> AddPackageByUriAsync(Uri packageUri, AddPackageOptions options)
        => Task.FromResult(Failed(packageUri));

    public Task<DeploymentResult> AddPackageAsync(Uri packageUri, IEnumerable<Uri> dependencyPackageUris, DeploymentOptions deploymentOptions)
        => Task.FromResult(Failed(packageUri));

    static DeploymentResult Failed(Uri packageUri)
    {
        var error = new PlatformNotSupportedException(
            $"Package {packageUri} was not deployed: there is no Windows package deployment service on this machine.");
        return new DeploymentResult(error.Message, error);
    }
}
