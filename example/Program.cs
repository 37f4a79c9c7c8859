// BepInEx's part: make the plug-in's GameObject, add the plug-in (its Awake runs) and run the
// engine's frames. The plug-in's log goes to the console.
using PEAK_AIO;
using UnityEngine;

var manager = new GameObject("BepInEx_Manager");
Object.DontDestroyOnLoad(manager);
manager.AddComponent<Plugin>();

for (int frame = 0; frame < 60; frame++)
    EngineLoop.RunFrame();

Debug.Log($"Ran {Time.frameCount} frames.");
