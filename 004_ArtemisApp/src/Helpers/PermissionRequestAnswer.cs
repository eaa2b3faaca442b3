/*
 * Holds a permission request's code, the requested permissions and their grant results.
 */
using Microsoft.Maui.ApplicationModel;

namespace Artemis.App.Helpers;


public class PermissionRequestAnswer
{
    public int requestCode;
    public string[] permissions;
    public PermissionStatus[] grantResults;
}
