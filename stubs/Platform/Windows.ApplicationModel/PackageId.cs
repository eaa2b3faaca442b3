// Stand-in for Windows.ApplicationModel.PackageId (identity fields of an MSIX package).
namespace Windows.ApplicationModel;

public sealed class PackageId
{
    public string FamilyName { get; set; }
}
