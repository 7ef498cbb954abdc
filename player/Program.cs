using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: boots the game to its main menu, then reads the player's input line by line.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        GameHost.Boot();
        if (!GameHost.RunUntilScene("MainMenu"))
        {
            Console.WriteLine("> the main menu did not open");
            return 1;
        }

        Console.WriteLine("> scene " + SceneManager.GetActiveScene().name);
        string line;
        while ((line = Console.ReadLine()) != null)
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

        EngineLoop.Quit();
        Console.WriteLine("> quit");
        return 0;
    }
}
