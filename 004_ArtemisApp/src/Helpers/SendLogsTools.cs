/*
 * Builds support-log messages by appending an app-info block and a device-info block to the log
 * text, then sends them either through the web API's logging call or by email. SendLogFileToWeb
 * reads a whole file and hands its text to SendLogsToWeb. Both send methods fill in a default
 * subject and body from the app name, version and build when those arguments are null or empty.
 */
using Artemis.App.Models;

namespace Artemis.App.Helpers;


public class SendLogsTools
{
    public static string GetAppInfo()
    {
        // The store line joins protocol, tenant subdomain and domain, with a dot only between
        // subdomain and domain; the trailing blank line keeps this block apart from whatever is
        // appended after it.
        return $"Application:{AppInfo.Name}, {AppInfo.VersionString}.{AppInfo.BuildString}" +
                $"\r\nStore: {Settings.WebCoreProtocol}{Settings.ActiveTenantSubdomain}.{Settings.WebCoreDomain}" +
                $"\r\nAppVersion: {typeof(SendLogsTools).Assembly.GetName().Version}" +
                $"\r\n\r\n";
    }

    public static string GetDeviceInfo()
    {
        // The display-info text is followed directly by the serial-number line, with no line break
        // added here between them.
        return $"Device: {DeviceInfoTool.GetDeviceName(false)}" +
                $"\r\nDevice info: {DeviceInfo.Manufacturer}, {DeviceInfo.Model}" +
                $"\r\nVersion: {DeviceInfo.VersionString} {DeviceInfo.DeviceType.ToString()}" +
                $"\r\n{DisplayInfoTool.ForLog()}" +
                $"Serial number: {Helpers.DeviceInfoTool.GetDeviceSerialNo()}" +
                $"\r\n\r\n";
    }

    // ------------------------------------------------------------------------
    // SendLogFileToWeb(file)
    //
    // Reads one log file and ships it via SendLogsToWeb.
    // ------------------------------------------------------------------------
    public static async Task<TaskResultModel<bool>> SendLogFileToWeb(FileListItem file, string body = null, System.Diagnostics.TraceEventType traceEventType = System.Diagnostics.TraceEventType.Warning)
    {
        // The whole file is read into memory at once, and any IO exception propagates to the
        // caller because nothing here catches it.
        string logs = System.IO.File.ReadAllText(file.FullName);
        string subject = $"Android Logs: {file.Name}";
        return await SendLogsToWeb(logs, subject, body, traceEventType);
    }

    public static async Task<TaskResultModel<bool>> SendLogsToWeb(string logs, string subject = null, string body = null, System.Diagnostics.TraceEventType traceEventType = System.Diagnostics.TraceEventType.Warning)
    {
        if (string.IsNullOrEmpty(subject)) subject = $"Android Logs: {AppInfo.Name}, {AppInfo.VersionString}.{AppInfo.BuildString}";
        if (string.IsNullOrEmpty(body)) body = $"Logs {AppInfo.Name}, {AppInfo.VersionString}.{AppInfo.BuildString}:\r\n";
        // The leading line break separates the log text from the app-info block; the final body is
        // body, then logs, then app info, then device info.
        string appInfo = "\r\n" + SendLogsTools.GetAppInfo();
        string deviceInfo = SendLogsTools.GetDeviceInfo();
        return await App.ApiService.LogToWebAsync(subject, body + logs + appInfo + deviceInfo, traceEventType);
    }

    public static async Task<TaskResultModel<bool>> SendLogsToEmail(string logs, string subject = null, string body = null, string email = null, System.Diagnostics.TraceEventType traceEventType = System.Diagnostics.TraceEventType.Warning)
    {
        TaskResultModel<bool> ret = new() { Response = false };
        if (string.IsNullOrEmpty(subject)) subject = $"Android Logs: {AppInfo.Name}, {AppInfo.VersionString}.{AppInfo.BuildString}";
        if (string.IsNullOrEmpty(body)) body = $"Logs {AppInfo.Name}, {AppInfo.VersionString}.{AppInfo.BuildString}:\r\n";
        string appInfo = "\r\n" + SendLogsTools.GetAppInfo();
        string deviceInfo = SendLogsTools.GetDeviceInfo();

        // A null email falls back to the support address from Settings, but an empty string is
        // passed through unchanged; ret starts as false and takes the SendEmail result.
        ret.Response = await Email.SendEmail(subject, body + logs + appInfo + deviceInfo, new List<string> { email ?? Settings.SupportEmail }); // default email adress
        return ret;
    }
}
