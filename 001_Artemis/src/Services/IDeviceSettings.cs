namespace Artemis.Services
{
    /// <summary>
    /// The device's own settings, as the app keeps them (the app's DeviceSettings); no member is called through it yet.
    /// </summary>
    public interface IDeviceSettings
    {
    }
}
