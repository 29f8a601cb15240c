// The console program: starts the game at its first scene (or --scene NAME) on the desktop player
// (or --platform Android|IPhonePlayer) and plays one command a line from standard input.
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        string platform = null, scene = "prestart";
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--platform") platform = args[i + 1];
            if (args[i] == "--scene") scene = args[i + 1];
        }
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        var host = new Host(platform);
        Console.WriteLine(host.Start(scene));
        string line;
        while (!host.Quit && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            string output = host.Execute(line);
            if (output != "") Console.WriteLine(output);
        }
        return 0;
    }
}
