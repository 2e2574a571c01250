using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

/// <summary>
/// Does the host's part: builds the scene, then runs the frames at about 60 a second until Escape
/// or the end of the input. Each typed line holds keys for some seconds: "DownArrow 1",
/// "Space 0.1", "LeftArrow DownArrow 0.5", or a bare "2" to wait with no key held.
/// </summary>
internal static class Program
{
    private static void Main()
    {
        Scene.Build();

        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                commands.Add(line);
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        double last = 0, holdUntil = 0;
        for (var frame = 1; Host.Running; frame++)
        {
            if (clock.Elapsed.TotalSeconds >= holdUntil)
            {
                Host.Keys.Clear();
                if (commands.TryTake(out var command))
                    holdUntil = clock.Elapsed.TotalSeconds + Hold(command);
                else if (commands.IsCompleted)
                    break;
            }

            var now = clock.Elapsed.TotalSeconds;
            Host.Frame((float)(now - last));
            last = now;
            var ahead = frame / 60.0 - clock.Elapsed.TotalSeconds;
            if (ahead > 0)
                Thread.Sleep(TimeSpan.FromSeconds(ahead));
        }
    }

    /// <summary>
    /// Holds the command's keys and returns for how many seconds.
    /// </summary>
    private static double Hold(string command)
    {
        var words = command.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || !double.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
        {
            Console.WriteLine("Type the keys to hold, then the seconds: DownArrow 1");
            return 0;
        }
        for (var i = 0; i < words.Length - 1; i++)
        {
            if (Enum.TryParse<KeyCode>(words[i], out var key))
                Host.Keys.Add(key);
            else
                Console.WriteLine("No such key: " + words[i]);
        }
        return seconds;
    }
}
