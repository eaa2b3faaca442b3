/*
 * Wraps device haptic feedback and flashlight control. Flashlight errors, including unsupported
 * hardware and a missing permission, are swallowed, so ToggleFlashlightAsync completes without
 * signalling whether the light changed.
 */
namespace Artemis.App.Services;

using System.Threading.Tasks;
using Microsoft.Maui.Devices;

internal class NativeService
{
    /// <summary>
    /// Always uses the click feedback type.
    /// </summary>
    public void TriggerHapticFeedback() => HapticFeedback.Default.Perform(HapticFeedbackType.Click);

    public async Task ToggleFlashlightAsync(bool turnon)
    {
        try
        {
            if (turnon)
            {
                await Flashlight.Default.TurnOnAsync();
            }
            else
            {
                await Flashlight.Default.TurnOffAsync();
            }
        }
        catch (FeatureNotSupportedException)
        {
        }
        catch (PermissionException)
        {
        }
        catch (Exception)
        {
            // Unable to turn on/off flashlight
        }
    }
}
