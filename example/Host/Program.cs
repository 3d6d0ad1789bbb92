// Host entry point: registers the scenes, loads one, runs frames and reads typed commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    const string Usage = "usage: Host.exe [1|2|3] [--fast] [--server URL]";

    public static int Main(string[] args)
    {
        int scene = 1;
        bool fast = false;
        string server = Environment.GetEnvironmentVariable("GAME_SERVICE_URL");
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--fast") fast = true;
            else if (args[i] == "--server" && i + 1 < args.Length) server = args[++i];
            else if (int.TryParse(args[i], out int n) && n >= 1 && n <= 3) scene = n;
            else
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
        }
        if (!string.IsNullOrEmpty(server)) ServiceController.SERVICE_URL = server;
        // Frames outrun the network under --fast, so each request is answered before the game goes on.
        if (fast) Environment.SetEnvironmentVariable("STUB_WEB_WAIT", "1");

        Scenes.Register();
        SceneManager.LoadScene(scene);
        // The scene loads at the end of the first frame and starts on the second: the first command sees it started.
        Commands.Step();
        Commands.Step();
        var commands = new Commands();
        if (fast) RunFast(commands);
        else RunPaced(commands);
        // The AI's worker thread is not a background thread, so leave without waiting for it.
        Console.Out.Flush();
        Environment.Exit(0);
        return 0;
    }

    // Each command runs as soon as it is read, then one frame; other frames run only inside wait and drag.
    static void RunFast(Commands commands)
    {
        string line;
        while (!commands.QuitRequested && (line = Console.ReadLine()) != null)
        {
            Write(commands.Run(line));
            // As in play, a frame passes before the next input: a panel just opened has started.
            Commands.Step();
        }
    }

    // Frames run at 60 per second of real time; lines typed meanwhile wait in a queue for the next frame.
    static void RunPaced(Commands commands)
    {
        var queue = new ConcurrentQueue<string>();
        var reader = new Thread(() =>
        {
            string read;
            while ((read = Console.ReadLine()) != null) queue.Enqueue(read);
            queue.Enqueue("quit");
        });
        reader.IsBackground = true;
        reader.Start();

        var clock = Stopwatch.StartNew();
        long frame = 0;
        int waitFrames = 0;
        while (!commands.QuitRequested)
        {
            while (waitFrames == 0 && !commands.QuitRequested && queue.TryDequeue(out string line))
            {
                if (Commands.IsWait(line, out float seconds)) waitFrames = Commands.Frames(seconds);
                else Write(commands.Run(line));
            }
            Commands.Step();
            if (waitFrames > 0) waitFrames--;
            frame++;
            var ahead = TimeSpan.FromSeconds(frame * (double)Commands.Frame) - clock.Elapsed;
            if (ahead > TimeSpan.Zero) Thread.Sleep(ahead);
        }
    }

    static void Write(string text)
    {
        if (text.Length > 0) Console.Out.WriteLine(text);
    }
}
