using System;
using System.IO;
using BepInEx;
using UnityEngine;
using Xunit;

// The plugin's patches and caches are process-wide: every test shares the one loaded plugin, and the
// tests of this one class run one at a time.
public class PunishedSetTests
{
    static readonly string Folder = Directory.CreateTempSubdirectory("punishedset").FullName;
    static readonly string Config = Path.Combine(Folder, "ralnelin.punishedset.cfg");
    static readonly string LoadLog;
    static PunishedSet plugin;

    static PunishedSetTests()
    {
        Paths.ConfigPath = Folder;
        LoadLog = Capture(() => plugin = new GameObject("BepInEx").AddComponent<PunishedSet>());
    }

    static string Capture(Action action)
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    [Fact]
    public void LoadingBindsTheConfigAndIsReady()
    {
        Assert.Contains("[Info:Punished Set] Punished Set ready for SideLoader items -849770 through -849773", LoadLog);
        Assert.Contains("[Stock]\n## Worlds that received", File.ReadAllText(Config));
        Assert.Contains("\nSeededWorlds = \n", File.ReadAllText(Config));
    }
}
