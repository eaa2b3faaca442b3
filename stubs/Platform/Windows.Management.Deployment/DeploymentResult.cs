// Stand-in for Windows.Management.Deployment.DeploymentResult (outcome of an MSIX deployment).
namespace Windows.Management.Deployment;

public sealed class DeploymentResult
{
    internal DeploymentResult(string errorText, Exception extendedErrorCode)
    {
        ErrorText = errorText;
        ExtendedErrorCode = extendedErrorCode;
    }

    public string ErrorText { get; }

    /// <summary>Null on success; otherwise carries the failure's HRESULT.</summary>
    public Exception ExtendedErrorCode { get; }
}
