using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

/// <summary>
/// Runs each game test in a process of its own, since a started game holds the multicast port and
/// its static state until the process ends: InChild starts this assembly again with the test's
/// name, Main calls that test there, and there InChild runs the body on the example's scene.
/// </summary>
internal static class Child
{
    public static readonly StringWriter Log = new StringWriter();
    private static bool inChild;

    private static int Main(string[] args)
    {
        inChild = true;
        Console.SetOut(Log);
        try
        {
            typeof(GameTests).GetMethod(args[0]).Invoke(new GameTests(), null);
            return 0;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(Log + "\n" + (e.InnerException ?? e));
            return 1;
        }
    }

    public static void InChild(Action body, [CallerMemberName] string test = null)
    {
        if (inChild)
        {
            Scene.Build();
            body();
            return;
        }
        var output = Run("\"" + typeof(Child).Assembly.Location + "\" " + test, "", 120);
        Assert.True(output.StartsWith("exit 0"), output);
    }

    /// <summary>
    /// Runs dotnet with the arguments and the input; returns "exit N" and what it printed.
    /// </summary>
    public static string Run(string arguments, string input, int seconds)
    {
        var info = new ProcessStartInfo("dotnet", arguments)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        using var process = Process.Start(info);
        process.StandardInput.Write(input);
        process.StandardInput.Close();
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEndAsync();
        if (!process.WaitForExit(seconds * 1000))
            process.Kill(true);
        process.WaitForExit();
        return "exit " + process.ExitCode + "\n" + output.Result + error.Result;
    }

    /// <summary>
    /// Runs frames of 1/60 s for the seconds with the keys held, then lets them go.
    /// </summary>
    public static void Frames(float seconds, params KeyCode[] keys)
    {
        Host.Keys.UnionWith(keys);
        for (var i = 0; i < seconds * 60; i++)
            Host.Frame(1 / 60f);
        Host.Keys.Clear();
    }

    /// <summary>
    /// Runs frames, paced to the clock so that datagrams arrive, until the condition holds.
    /// </summary>
    public static void Until(Func<bool> condition, float seconds = 10)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
            Host.Frame(1 / 60f);
            System.Threading.Thread.Sleep(5);
        }
    }
}
