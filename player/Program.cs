using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: boots the game to its main menu and keeps its frames running in step with the wall
/// clock, carrying out the player's input lines as they come.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        var input = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                input.Add(line);
            }

            input.CompleteAdding();
        }) {IsBackground = true}.Start();

        GameHost.Boot();
        EngineLoop.PaceToWallClock = true;
        if (!GameHost.RunUntilScene("MainMenu"))
        {
            Console.WriteLine("> the main menu did not open");
            return 1;
        }

        EngineLoop.RunSeconds(0.5f);
        Console.WriteLine("> " + GameHost.Execute("show"));
        while (!input.IsCompleted)
        {
            string line;
            if (input.TryTake(out line))
            {
                if (line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }

                string result = GameHost.Execute(line);
                if (result != null)
                {
                    Console.WriteLine("> " + result);
                }
            }
            else
            {
                EngineLoop.Frame();
            }
        }

        GameHost.Quit();
        Console.WriteLine("> quit");
        return 0;
    }
}
