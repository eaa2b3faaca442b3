namespace Artemis.Services
{
    /// <summary>
    /// This device's settings for the API and the Sarah server (nothing reads them through this
    /// contract yet).
    /// </summary>
    public interface IDeviceSettings
    {
    }
}
