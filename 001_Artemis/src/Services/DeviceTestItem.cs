using System.Diagnostics;

namespace Artemis.Services
{
    /// <summary>
    /// The result of testing one device of a Sarah server.
    /// </summary>
    public class DeviceTestItem
    {
        public string Code { get; set; }
        public string DeviceName { get; set; }
        public string Message { get; set; }
        /// <summary>Error (or Critical) for a device that failed, Warning, else a device that works.</summary>
        public TraceEventType MessageType { get; set; }
    }
}
