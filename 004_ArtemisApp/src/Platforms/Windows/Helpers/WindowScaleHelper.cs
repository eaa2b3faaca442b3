using Microsoft.Maui.Devices;

namespace Artemis.App.Platforms.Windows.Helpers;

/// <summary>
/// Mierka displeja: prepocet dip na pixely.
/// </summary>
static class WindowScaleHelper
{
    /// <summary>Mierka hlavneho displeja; 1, ked ju displej neuvadza.</summary>
    internal static double Get()
    {
        try
        {
            double density = DeviceDisplay.Current.MainDisplayInfo.Density;
            return density > 0 ? density : 1;
        }
        catch (Exception)
        {
            return 1;
        }
    }

    internal static int ToPixels(int dip) => (int)Math.Round(dip * Get());
}
