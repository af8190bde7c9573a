using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Starts the tool as the engine would (first scene DisplaySetupTool), then reads one command a
/// line from standard input until its end, "quit" or Application.Quit. PlayerPrefs.json,
/// StreamingAssets and Resources (where a licence file would go) are kept in the folder named by
/// STUB_DATA, else in display-setup-data under the temporary folder.
/// </summary>
public static class Program
{
    public static void Main()
    {
        EngineLoop.DataPath = Environment.GetEnvironmentVariable("STUB_DATA") ?? Path.Combine(Path.GetTempPath(), "display-setup-data");
        Scenes.Register();
        SceneManager.LoadScene("DisplaySetupTool");
        EngineLoop.Frames(60);

        string line;
        while (!Commands.Ended && (line = Console.ReadLine()) != null)
        {
            Console.Write(Commands.Run(line));
        }
    }
}
