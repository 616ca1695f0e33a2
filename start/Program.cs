// The start program: boots the game the way the engine would and travels to a location.
// Usage: dotnet run --project start -- [Location] [--data DIR] [--frames N]
using System;
using System.IO;

public static class Program
{
    public static int Main(string[] args)
    {
        string location = null;
        string dataPath = Path.Combine(Directory.GetCurrentDirectory(), "data");
        int frames = 3000;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length) dataPath = args[++i];
            else if (args[i] == "--frames" && i + 1 < args.Length) frames = int.Parse(args[++i]);
            else location = args[i];
        }

        Boot boot = Boot.Start(dataPath, location);
        if (!boot.Run(frames))
        {
            Console.WriteLine("START FAILED: " + boot.Report());
            return 1;
        }
        Console.WriteLine("REACHED: " + boot.Report());
        return 0;
    }
}
