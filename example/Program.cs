// dotnet run --project example -- <Intro|Game|CharacterSelect|Gacha|Test> [--platform P] [--data DIR] [--user ID] [--language L]
// Loads the scene, then reads commands from standard input (see Commands.cs and the README).
using System;
using System.IO;
using EasyMobile;
using UnityEngine;
using UnityEngine.Hosting;

public static class Program
{
    public static int Main(string[] args)
    {
        // Without a known scene name as the first argument, usage goes to standard error and exit
        // code 2 is returned before anything is set up.
        if (args.Length == 0 || Array.IndexOf(Scenes.Names, args[0]) < 0)
        {
            Console.Error.WriteLine("usage: <" + string.Join("|", Scenes.Names) + "> [--platform LinuxEditor|Android|IPhonePlayer] [--data DIR] [--user ID] [--language English|Korean]");
            return 2;
        }
        // The default data folder lives under the system temp path; a --data option read below
        // replaces it.
        Host.PersistentDataPath = Path.Combine(Path.GetTempPath(), "HighHigh");
        // Options are read as name-value pairs from index 1: unknown names are ignored, a trailing
        // name without a value is dropped, and Enum.Parse throws on an unknown platform or
        // language.
        for (int i = 1; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--platform": Host.Platform = Enum.Parse<RuntimePlatform>(args[i + 1]); break;
                case "--data": Host.PersistentDataPath = Path.GetFullPath(args[i + 1]); break;
                case "--user": StandIn.SignedInUser = args[i + 1]; break;
                case "--language": Host.SystemLanguage = Enum.Parse<SystemLanguage>(args[i + 1]); break;
            }
        }

        // Registration comes before the scene is loaded by name.
        Scenes.Register();
        Host.LoadScene(args[0]);
        var commands = new Commands(Console.Out);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Each input line is echoed with a > prefix before it runs; the loop ends at end of
            // input or when Run returns false.
            Console.WriteLine("> " + line);
            if (!commands.Run(line)) break;
        }
        // PlayerPrefs are saved once, after the command loop ends.
        PlayerPrefs.Save();
        return 0;
    }
}
