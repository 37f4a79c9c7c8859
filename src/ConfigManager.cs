using BepInEx.Configuration;
using UnityEngine;

namespace PEAK_AIO;

/// <summary>
/// The plug-in's general config entries. Fullbright binds its own settings in Fullbright.Init.
/// </summary>
internal static class ConfigManager
{
    public static ConfigEntry<bool> Fullbright;
    public static ConfigEntry<KeyCode> BoardKey;

    public static void Init(ConfigFile cfg)
    {
        Fullbright = cfg.Bind("Fullbright", "Enabled", false, "Light everything evenly.");
        BoardKey = cfg.Bind("Board", "Key", KeyCode.F1, "Opens and closes the board.");
    }
}
