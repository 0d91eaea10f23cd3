// A run of the example for a test: a fresh host and data folder, a scene loaded as the example
// loads it, commands typed as a player types them.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Play : IDisposable
{
    /// <summary>
    /// Static, so scenes are registered once per process. Host is shared static state, which is why
    /// parallel test runs are disabled above.
    /// </summary>
    private static bool s_registered;
    private readonly StringWriter _output = new StringWriter();
    private readonly Commands _commands;

    /// <summary>
    /// A fresh folder per run, removed on Dispose, so no run sees another's save files.
    /// </summary>
    public string DataPath { get; } = Path.Combine(Path.GetTempPath(), "highhigh-test-" + Guid.NewGuid().ToString("N"));

    public Play(RuntimePlatform platform = RuntimePlatform.LinuxEditor, string user = null)
    {
        if (!s_registered)
        {
            Scenes.Register();
            s_registered = true;
        }
        Host.EchoLogs = false;
        Host.Reset();
        Host.Platform = platform;
        Host.SystemLanguage = SystemLanguage.English;
        Host.PersistentDataPath = DataPath;
        EasyMobile.StandIn.SignedInUser = user;
        // A fixed seed keeps the random level layout the same on every run.
        UnityEngine.Random.InitState(7);
        _commands = new Commands(_output);
    }

    // A user who has already played the tutorial (desktop data lives in PlayerPrefs).
    public Play Veteran()
    {
        PlayerPrefs.SetInt("TUTORIAL", 1);
        PlayerPrefs.Save();
        return this;
    }

    public Play Load(string scene)
    {
        Host.LoadScene(scene);
        return this;
    }

    public void Run(params string[] lines)
    {
        foreach (var line in lines) _commands.Run(line);
    }

    // What the screen shows now.
    public string Screen()
    {
        // Clearing the buffer drops the output of earlier commands, so only this screen dump is
        // returned.
        _output.GetStringBuilder().Clear();
        _commands.Run("screen");
        return _output.ToString();
    }

    public static T Find<T>() where T : Component => Host.FindAll<T>().FirstOrDefault();
    public static string Scene => Host.ActiveScene;
    public static Player Player => Find<Player>();

    public void Dispose()
    {
        // The host is reset before the folder is deleted.
        Host.Reset();
        if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
    }
}
