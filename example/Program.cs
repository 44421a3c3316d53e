// The start: plays the host's part once, BepInEx loading the plugin, SideLoader making the items and
// the game calling what the plugin patches, and prints what comes back. The config folder is the
// first argument, else a new temporary folder.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;

Paths.ConfigPath = args.Length > 0 ? args[0] : Directory.CreateTempSubdirectory("punishedset").FullName;
string config = Path.Combine(Paths.ConfigPath, "ralnelin.punishedset.cfg");
PunishedSet plugin = new GameObject("BepInEx").AddComponent<PunishedSet>();

Console.WriteLine(config + ": " + File.ReadLines(config).First(l => l.StartsWith("SeededWorlds")));
