using System.Diagnostics;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorviTix.Tests;

/// <summary>
/// Runs the app as a user would: the host program with one command a line on its standard input,
/// against the amplifier stand-in, and returns everything it printed.
/// </summary>
public sealed class HostRun
{
    public string Data { get; } = Directory.CreateTempSubdirectory("norvitix-").FullName;

    /// <summary>Starts the app in this run's app-data folder, types the lines and waits for it to end.</summary>
    public string Run(params string[] lines)
    {
        var psi = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "Host.dll"), "--data", Data])
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        using var p = Process.Start(psi)!;
        var output = p.StandardOutput.ReadToEndAsync();
        foreach (var line in lines)
            p.StandardInput.WriteLine(line);
        p.StandardInput.Close();
        Assert.True(p.WaitForExit(120_000), "the host did not end");
        string text = output.Result;
        Assert.DoesNotContain("UNHANDLED", text);
        return text;
    }

    /// <summary>Picks the default model and connects to the amplifier with its empty password.</summary>
    public static readonly string[] Online = ["tap dev_61806", "press btn_Cnnt", "tap ble_0", "tap btn_Ok"];

    /// <summary>The screen printed after the last command of a run.</summary>
    public static string Last(string output) => output[output.LastIndexOf("\n> ", StringComparison.Ordinal)..];
}
