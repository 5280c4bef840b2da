// The start: stands in for the Unity player. It registers the scenes (Scenes.cs), runs the frame
// loop and reads typed commands between frames.
//   dotnet run --project runner -- master   the master server on 127.0.0.1:15940
//   dotnet run --project runner -- server   a game server, waiting at the game choice screen
//   dotnet run --project runner             a client at the title screen
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using BeardedManStudios.Forge.Networking;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Runner
{
    public const string MasterHost = "127.0.0.1";
    public const ushort MasterPort = 15940;

    public static void Main(string[] args)
    {
        string mode = args.Length > 0 ? args[0] : "client";
        if (mode == "master")
        {
            new MasterServer(MasterHost, MasterPort).Start();
            Console.Error.WriteLine($"Master server on {MasterHost}:{MasterPort}");
            while (Console.ReadLine() is string line && line.Trim() != "quit") { }
            return;
        }

        Boot();
        if (mode == "server") Host(1 / 60f);
        Loop();
    }

    /// <summary>Loads scene 0 from a clean engine; GameManager then loads the title.</summary>
    public static void Boot()
    {
        Engine.Reset();
        Scenes.Register();
        SceneManager.LoadSceneAsync(0, LoadSceneMode.Single);
    }

    /// <summary>The server's start: once the title has started, TitleMenu.Host.</summary>
    public static void Host(float frameSeconds)
    {
        TitleMenu menu;
        while ((menu = UnityEngine.Object.FindObjectOfType<TitleMenu>()) == null) Engine.Step(frameSeconds);
        menu.Host();
    }

    static void Loop()
    {
        var commands = new ConcurrentQueue<string>();
        new Thread(() =>
        {
            while (Console.ReadLine() is string line) commands.Enqueue(line);
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        double last = 0, waitUntil = 0;
        while (!Engine.QuitRequested)
        {
            while (Time.time >= waitUntil && commands.TryDequeue(out string line))
            {
                string[] words = line.Trim().Split(' ', 2);
                if (words[0] == "wait" && words.Length > 1) waitUntil = Time.time + float.Parse(words[1], CultureInfo.InvariantCulture);
                else if (words[0] == "quit") return;
                else if (Command(line) is string output)
                {
                    Console.WriteLine(output);
                    Console.Out.Flush();
                }
            }
            double now = clock.Elapsed.TotalSeconds;
            Engine.Step((float)Math.Min(now - last, 0.1));
            last = now;
            Thread.Sleep(15);
        }
    }

    /// <summary>Runs one typed command; returns what it prints, if anything.</summary>
    public static string Command(string line)
    {
        string[] words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "show":
                return Engine.Dump();
            case "click":
                GameObject target = Need(rest);
                if (target == null) return null;
                if (target.GetComponent<Collider2D>() != null) Engine.PressWorld(target);
                else Engine.Press(target);
                return null;
            case "hover":
                if (Need(rest) is GameObject entered) Engine.Hover(entered);
                return null;
            case "leave":
                if (Need(rest) is GameObject left) Engine.Leave(left);
                return null;
            case "type":
            case "slide":
                // The object's name may hold spaces: the longest leading words that name one with an
                // input field (or a slider); the text after them may be empty.
                string[] parts = rest.Split(' ');
                for (int count = parts.Length; count > 0; count--)
                {
                    GameObject field = Engine.Find(string.Join(" ", parts.Take(count)));
                    if (field == null || (words[0] == "type" ? field.GetComponent<TMP_InputField>() == null : field.GetComponent<Slider>() == null)) continue;
                    string value = string.Join(" ", parts.Skip(count));
                    if (words[0] == "type") Engine.Type(field, value);
                    else Engine.Slide(field, float.Parse(value, CultureInfo.InvariantCulture));
                    return null;
                }
                Console.Error.WriteLine("No active object in: " + rest);
                return null;
            default:
                Console.Error.WriteLine("Commands: show, click NAME, hover NAME, leave NAME, type NAME TEXT, slide NAME VALUE, wait SECONDS, quit; NAME#N is the Nth NAME");
                return null;
        }
    }

    static GameObject Need(string name)
    {
        GameObject target = Engine.Find(name);
        if (target == null) Console.Error.WriteLine("No active object named " + name);
        return target;
    }
}
