/*
 * Runs one runner process in a given mode and talks to it over its standard streams: commands go
 * in on stdin, each stdout line is queued for Show, and stderr builds up in a log. Show asks for a
 * fresh screen, WaitFor polls Show until a regex matches or stops matching, and WaitForLog polls
 * the log. Dispose kills the process if it is still running.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>One runner process (master, server or client), driven through its commands and `show`.</summary>
sealed class Peer : IDisposable
{
    readonly Process process;
    readonly BlockingCollection<string> output = new BlockingCollection<string>();
    readonly StringBuilder log = new StringBuilder();

    public Peer(string mode = "client")
    {
        // The in-process server of an earlier test lets go of its port.
        Engine.Reset();
        // dotnet is given the runner assembly's path with a .dll extension, then the mode as its
        // single argument.
        var start = new ProcessStartInfo("dotnet", $"\"{Path.ChangeExtension(typeof(Runner).Assembly.Location, ".dll")}\" {mode}")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        process = Process.Start(start);
        // A null Data marks the end of the stream and is not queued, so the queue holds only real
        // lines.
        process.OutputDataReceived += (_, e) => { if (e.Data != null) output.Add(e.Data); };
        // The handler runs on another thread, so the log is locked here and in Log.
        process.ErrorDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public string Log { get { lock (log) return log.ToString(); } }

    public void Do(params string[] commands)
    {
        foreach (string command in commands) process.StandardInput.WriteLine(command);
    }

    public string Show()
    {
        // Stale lines are dropped so that the screen read below is only the reply to this show.
        while (output.TryTake(out _)) { }
        Do("show");
        var screen = new StringBuilder();
        // A screen ends at its first empty line, or when no line arrives within 10 seconds;
        // whatever came by then is returned, even if that is nothing.
        for (string line; output.TryTake(out line, 10000) && line != "";) screen.AppendLine(line);
        return screen.ToString();
    }

    /// <summary>The screen once it matches (or no longer does), else the test fails with the last one seen.</summary>
    public string WaitFor(string pattern, bool present = true, int seconds = 30)
    {
        string screen = "";
        for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < seconds; Thread.Sleep(300))
        {
            // With present false, this returns the first screen that does not match.
            if (Regex.IsMatch(screen = Show(), pattern) == present) return screen;
        }
        Assert.Fail($"{(present ? "Never saw" : "Still saw")} {pattern} in:\n{screen}\nLog:\n{Log}");
        return null;
    }

    public void WaitForLog(string text, int seconds = 30)
    {
        // The log is checked before the clock, so text that is already logged returns at once.
        for (var clock = Stopwatch.StartNew(); !Log.Contains(text); Thread.Sleep(200))
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, $"Never logged {text}:\n{Log}");
        }
    }

    /// <summary>
    /// Returns false if the process is still running after the given number of seconds.
    /// </summary>
    public bool Exited(int seconds = 10) { return process.WaitForExit(seconds * 1000); }

    public void Dispose()
    {
        if (!process.HasExited) process.Kill();
        process.WaitForExit();
    }
}
