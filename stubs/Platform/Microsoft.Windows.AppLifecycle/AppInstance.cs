// Stand-in for Microsoft.Windows.AppLifecycle.AppInstance (Windows App SDK app lifecycle).
using System.Runtime.InteropServices;
using Windows.ApplicationModel.Core;

namespace Microsoft.Windows.AppLifecycle;

public sealed class AppInstance
{
    AppInstance()
    {
    }

    /// <summary>
    /// The command line that starts this program again, its executable first; the head sets it.
    /// Where it is not set (a test host), there is nothing to restart.
    /// </summary>
    public static string[] RestartCommandLine { get; set; }

    // The terminal as the program found it (read when the head sets the command line): the console
    // changes it while it waits for a line, and the program started again would keep it so.
    static readonly byte[] Terminal = new byte[128];
    static readonly bool HasTerminal = tcgetattr(0, Terminal) == 0;

    /// <summary>
    /// The real call ends the process and starts it anew through the Windows App SDK runtime; it
    /// returns only on failure. Here the process is replaced by the program started again with
    /// <see cref="RestartCommandLine"/> (same process, console and standard input), so the
    /// arguments are not passed on. It returns the failure reason when that can't be done, and
    /// the caller takes its own fallback.
    /// </summary>
    public static AppRestartFailureReason Restart(string arguments)
    {
        if (RestartCommandLine == null)
            return AppRestartFailureReason.Other;
        if (HasTerminal)
            tcsetattr(0, 0, Terminal);
        execv(RestartCommandLine[0], [.. RestartCommandLine, null]);
        return AppRestartFailureReason.Other;
    }

    [DllImport("libc", SetLastError = true)]
    static extern int execv(string path, string[] argv);

    [DllImport("libc")]
    static extern int tcgetattr(int fd, byte[] termios);

    [DllImport("libc")]
    static extern int tcsetattr(int fd, int optionalActions, byte[] termios);
}
