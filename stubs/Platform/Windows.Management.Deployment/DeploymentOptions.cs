// Stand-in for Windows.Management.Deployment.DeploymentOptions (MSIX deployment flags).
namespace Windows.Management.Deployment;

[Flags]
public enum DeploymentOptions : uint
{
    ForceApplicationShutdown = 1,
}
