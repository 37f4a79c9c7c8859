using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Newtonsoft.Json;
using PEAK_AIO.Patches;
using PEAK_AIO.UI;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UIElements;

namespace PEAK_AIO;

/// <summary>
/// The start: BepInEx adds this to its GameObject, and Awake binds the config, applies every patch
/// in the assembly and adds the plug-in's behaviours, custom ascents and randomiser panel. It also
/// carries the room's map settings and view IDs from the host to the clients.
/// </summary>
[BepInPlugin("peak.aio", "PEAK AIO", "1.0.0")]
public class Plugin : BaseUnityPlugin
{
    private const int SyncViewID = 990;

    public static Plugin Instance;
    internal new static ManualLogSource Logger;
    public static ConfigEntry<int> ascentsUnlocked;
    public static ConfigEntry<bool> ascent13Disabler;

    public MapSettings mapSettings;
    public MapSettings roomMapSettings;

    public static bool loadingQuickSave;
    public static List<int> viewIDsToSend = new List<int>();
    public static List<PhotonView> viewsRequiringIDs = new List<PhotonView>();
    public static bool awaitingViewIDs;
    public static List<int> receivedViewIDs = new List<int>();

    private PhotonView view;

    private void Awake()
    {
        Instance = this;
        Logger = base.Logger;

        ConfigManager.Init(Config);
        Fullbright.Init(Config);
        ascentsUnlocked = Config.Bind("Ascents", "AscentsUnlocked", 0, "Ascents beaten, kept beside the game's own stat.");
        ascent13Disabler = Config.Bind("Ascents", "DisableAscent13", false, "Keeps revive statues and allows reviving the dead.");

        mapSettings = MapSettings.CreateDefaultMapSettings();

        new Harmony("peak.aio").PatchAll();

        AscentGimmickHandler.Register(new FallDamageGimmick(), new HelpingIsBadGimmick(), new OccultStatueGimmick(),
            new SkeletonGimmick(), new CampfireGimmick());

        view = gameObject.AddComponent<PhotonView>();
        view.ViewID = SyncViewID;
        gameObject.AddComponent<Fullbright>();
        gameObject.AddComponent<AioBoard>();

        var panel = new GameObject("TerrainRandomiser");
        DontDestroyOnLoad(panel);
        var document = panel.AddComponent<UIDocument>();
        // The engine draws a document, and its fields send change events, only through its panel settings.
        document.panelSettings = ScriptableObject.CreateInstance<PanelSettings>();
        document.visualTreeAsset =
            AssetBundle.LoadFromMemory(Resource1.terrainrandomiser).LoadAsset<VisualTreeAsset>("TerrainRandomiser");
        panel.AddComponent<RandomiserUIManager>();

        Logger.LogInfo("PEAK AIO loaded.");
    }

    private void Update()
    {
        // Ascent 12's grab cooldown, in seconds.
        GUIManagerPatches.Grasp.SinceLastGrab += Time.deltaTime;
    }

    /// <summary>Sends the room's settings to the other players, also to those who join later.</summary>
    public static void SyncWithClients(MapSettings settings)
    {
        Instance.view.RPC(nameof(RPC_ReceiveMapSettings), RpcTarget.OthersBuffered, JsonConvert.SerializeObject(settings));
    }

    public void SendViewIDsToClients(List<int> viewIDs)
    {
        view.RPC(nameof(RPC_ReceiveViewIDs), RpcTarget.OthersBuffered, viewIDs.ToArray());
    }

    [PunRPC]
    private void RPC_ReceiveMapSettings(string json)
    {
        roomMapSettings = JsonConvert.DeserializeObject<MapSettings>(json);
    }

    /// <summary>IDs that arrive before the map is done wait for HandleUnassignedViews.</summary>
    [PunRPC]
    private void RPC_ReceiveViewIDs(int[] viewIDs)
    {
        receivedViewIDs = new List<int>(viewIDs);
        if (awaitingViewIDs)
            UpdateRequiredViewIDs();
    }

    /// <summary>The host's IDs and this client's queue follow the same hierarchy order.</summary>
    public void UpdateRequiredViewIDs()
    {
        for (int i = 0; i < viewsRequiringIDs.Count && i < receivedViewIDs.Count; i++)
            viewsRequiringIDs[i].ViewID = receivedViewIDs[i];

        viewsRequiringIDs.Clear();
        receivedViewIDs.Clear();
        awaitingViewIDs = false;
    }
}
