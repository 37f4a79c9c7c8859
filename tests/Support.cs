/*
 * Sets up a shared test environment in which the plug-in is created once per run and each test
 * first restores the shared state. The fixture points the config folder at a fresh temporary path,
 * hangs `Plugin` on a persistent manager object and runs one frame. `World` reloads the test
 * scene, makes this side the master client, clears the sent-message log, and puts time, ascent and
 * the map settings back to their defaults. It also advances frames and builds objects whose
 * components are all added before any of them wakes.
 */
using System;
using System.IO;
using BepInEx;
using PEAK_AIO;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PEAK_AIO.Tests;

/// <summary>Loads the plug-in once per run, as BepInEx does, with a fresh config folder.</summary>
public sealed class PluginFixture
{
    public PluginFixture()
    {
        // A new GUID folder per run keeps config written by an earlier run from changing the
        // plug-in's starting settings.
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "peak-aio-tests-" + Guid.NewGuid().ToString("N"));
        var manager = new GameObject("BepInEx_Manager");
        // Without this, the scene load in `Reset` would destroy the plug-in that every test
        // reaches through `Plugin.Instance`.
        UnityEngine.Object.DontDestroyOnLoad(manager);
        manager.AddComponent<Plugin>();
        // One frame lets the plug-in finish starting up before the first test uses it.
        EngineLoop.RunFrame();
    }
}

/// <summary>
/// Tests join this fixture by putting this same name in their `Collection` attribute.
/// </summary>
[CollectionDefinition("Plugin")]
public sealed class PluginCollection : ICollectionFixture<PluginFixture> { }

/// <summary>Builds small scenes from stand-in objects and resets the stand-ins' shared state.</summary>
public static class World
{
    public static void Reset()
    {
        SceneManager.LoadScene("Test");
        PhotonNetwork.IsMasterClient = true;
        // Tests lower this to -1 to play a host that is not yet in a room.
        PhotonNetwork.MasterClient.ActorNumber = 1;
        PhotonNetwork.SentToOthers.Clear();
        Time.timeScale = 1f;
        Ascents.currentAscent = 0;
        // Drops any settings a previous test received as a client.
        Plugin.Instance.roomMapSettings = null;
        var settings = Plugin.Instance.mapSettings;
        var defaults = MapSettings.CreateDefaultMapSettings();
        settings.enableRandomiser = settings.autoRandomSeed = settings.fullyRandom = false;
        settings.seed = defaults.seed;
        // Each section is forced on with the default biome and variant, indexed in step with the
        // defaults list.
        for (int i = 0; i < settings.sectionSettings.Count; i++)
        {
            var s = settings.sectionSettings[i];
            s.overrideEnabled = true;
            s.selectedBiomeType = defaults.sectionSettings[i].selectedBiomeType;
            s.selectedVariant = defaults.sectionSettings[i].selectedVariant;
            s.randomBiome = s.randomVariant = false;
        }
    }

    public static void Frames(int count, float seconds = 0.02f)
    {
        for (int i = 0; i < count; i++) EngineLoop.RunFrame(seconds);
    }

    /// <summary>A GameObject whose components all exist before the first of them wakes.</summary>
    public static GameObject Make(string name, Transform parent = null, params Type[] components)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(parent);
        foreach (var type in components) go.AddComponent(type);
        go.SetActive(true);
        return go;
    }

    public static T Make<T>(string name, Transform parent = null) where T : Component => Make(name, parent, typeof(T)).GetComponent<T>();

    public static Character Character(bool local)
    {
        var c = Make("Character", null, typeof(CharacterData), typeof(CharacterAfflictions), typeof(CharacterItems),
            typeof(CharacterMovement), typeof(CharacterGrabbing), typeof(Character)).GetComponent<Character>();
        // `global::` is needed because the method's own name hides the `Character` type.
        if (local) global::Character.localCharacter = c;
        return c;
    }
}
