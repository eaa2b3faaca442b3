using System.Diagnostics;

namespace Artemis.App.Tests;

/// <summary>
/// The README's start line: the head as its own process, driven through standard input.
/// </summary>
public class HeadProcessTests
{
    static string HeadDll => Path.Combine(AppContext.BaseDirectory, "Head.dll");

    static (int ExitCode, string Output) RunHead(string data, string input)
    {
        var start = new ProcessStartInfo("dotnet", $"\"{HeadDll}\" --data \"{data}\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        using var process = Process.Start(start);
        var output = process.StandardOutput.ReadToEndAsync();
        process.StandardInput.Write(input);
        process.StandardInput.Close();
        Assert.True(process.WaitForExit(120_000), "the head did not end");
        return (process.ExitCode, output.Result + process.StandardError.ReadToEnd());
    }

    [Fact]
    public void Start_shows_the_first_page_takes_a_command_and_quit_closes_the_app_through_CloseApp()
    {
        var data = Directory.CreateTempSubdirectory("artemis-head-").FullName;
        var (exitCode, output) = RunHead(data, "tap Cancel\ntap Other\nquit\n");

        Assert.True(exitCode == 0, output);
        // With no venue set up the wizard is the first page; its Cancel goes to the sign-in page, whose "Other" tile opened the login fields.
        Assert.StartsWith("== SetupInitDbWizardPage \"New local company\" at //SignInPage/SetupInitDbWizardPage ==", output);
        Assert.Contains("== SignInPage at //SignInPage ==", output);
        Assert.Contains("LoginEnt:", output);
        Assert.Contains("> quit", output);
        // CloseApp saved the window state and flushed the logs before the app quit.
        var preferences = File.ReadAllText(Path.Combine(data, "preferences.json"));
        Assert.Contains("HasWindowState", preferences);
    }
}
