namespace Artemis.Services
{
    /// <summary>
    /// The device's own settings (its credentials, Sarah endpoint, database id), as the app keeps them.
    /// </summary>
    public interface IDeviceSettings
    {
    }
}
