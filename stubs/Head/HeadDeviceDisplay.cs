// Stand-in for the Windows head's DeviceDisplay: one fixed full-HD display, since this machine has no screen.
using Microsoft.Maui.Devices;

namespace Head
{
    public sealed class HeadDeviceDisplay : IDeviceDisplay
    {
        public bool KeepScreenOn { get; set; }

        public DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1920, 1080, 1, DisplayOrientation.Landscape, DisplayRotation.Rotation0, 60);

        public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
    }
}
