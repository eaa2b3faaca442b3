namespace Artemis.Services
{
    /// <summary>
    /// The device's own settings, as the app keeps them (the app's DeviceSettings); it declares no members.
    /// </summary>
    public interface IDeviceSettings
    {
    }
}
