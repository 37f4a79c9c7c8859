/*
 * Checks how map settings and `PhotonView` IDs pass from host to clients. A host building an
 * island sends two RPCs: the settings as JSON, and the island's view IDs as a buffered message to
 * others. `Client` replays those messages into a freshly reset scene as a non-master, delivering
 * the IDs before or after the map is built. Both orders must give the host's IDs and biomes. A
 * host without a room leaves the IDs at zero and sends nothing until `OnJoinedRoom`.
 */
using System.Linq;
using Newtonsoft.Json;
using Photon.Pun;
using Xunit;

namespace PEAK_AIO.Tests;

[Collection("Plugin")]
public class SyncTests
{
    /// <summary>
    /// `true` also counts views on inactive children, so the arrays cover every view on the island.
    /// </summary>
    private static int[] ViewIDs(MapHandler map) => map.GetComponentsInChildren<PhotonView>(true).Select(v => v.ViewID).ToArray();
    /// <summary>
    /// `Single` fails if the RPC was sent zero times or more than once.
    /// </summary>
    private static RpcMessage Sent(string method) => PhotonNetwork.SentToOthers.Single(m => m.methodName == method);

    /// <summary>A client's island, given the host's settings, and its IDs before or after its map is done.</summary>
    private static MapHandler Client(RpcMessage settings, RpcMessage ids, bool idsFirst)
    {
        World.Reset();
        // Set after `Reset`, which always restores master status.
        PhotonNetwork.IsMasterClient = false;
        settings.Deliver();
        // The received JSON is stored as `roomMapSettings`, so serialising it again must give back
        // the same string.
        Assert.Equal(settings.parameters[0], JsonConvert.SerializeObject(Plugin.Instance.roomMapSettings));
        if (idsFirst) ids.Deliver();
        var map = GenerationTests.Island();
        World.Frames(1);
        if (!idsFirst) ids.Deliver();
        // A client must not send either RPC itself.
        Assert.Empty(PhotonNetwork.SentToOthers);
        return map;
    }

    [Fact]
    public void HostSendsSettingsAndViewIDsThatClientsApplyInOrder()
    {
        World.Reset();
        Plugin.Instance.mapSettings.enableRandomiser = true;
        Plugin.Instance.mapSettings.sectionSettings[2].selectedBiomeType = Biome.BiomeType.Mesa;
        var host = GenerationTests.Island();
        World.Frames(1);
        var hostIDs = ViewIDs(host);
        Assert.All(hostIDs, id => Assert.NotEqual(0, id));
        var settings = Sent("RPC_ReceiveMapSettings");
        var ids = Sent("RPC_ReceiveViewIDs");
        Assert.Equal(RpcTarget.OthersBuffered, ids.target);
        Assert.Equal(hostIDs, (int[])ids.parameters[0]);

        var after = Client(settings, ids, false);
        Assert.Equal(hostIDs, ViewIDs(after));
        Assert.Equal(host.biomes, after.biomes);
        // Once the IDs are applied, the client has cleared the received settings and no longer
        // waits for IDs.
        Assert.Null(Plugin.Instance.roomMapSettings);
        Assert.False(Plugin.awaitingViewIDs);

        Assert.Equal(hostIDs, ViewIDs(Client(settings, ids, true)));
        // Leaves the client state behind in a clean, reset world for later tests.
        World.Reset();
    }

    [Fact]
    public void HostWithoutARoomSendsOnceOnJoining()
    {
        World.Reset();
        PhotonNetwork.MasterClient.ActorNumber = -1;
        Plugin.Instance.mapSettings.enableRandomiser = true;
        var host = GenerationTests.Island();
        World.Frames(1);
        // Without a room, no IDs are allocated, so every view still reads 0.
        Assert.All(ViewIDs(host), id => Assert.Equal(0, id));
        Assert.Empty(PhotonNetwork.SentToOthers);

        PhotonNetwork.MasterClient.ActorNumber = 1;
        var connector = World.Make<NetworkConnector>("Network");
        connector.OnJoinedRoom();
        Assert.All(ViewIDs(host), id => Assert.NotEqual(0, id));
        Assert.Equal(ViewIDs(host), (int[])Sent("RPC_ReceiveViewIDs").parameters[0]);
        Assert.Equal(JsonConvert.SerializeObject(Plugin.Instance.roomMapSettings), Sent("RPC_ReceiveMapSettings").parameters[0]);

        connector.OnJoinedRoom();
        // Still two messages, because a second join sends nothing more.
        Assert.Equal(2, PhotonNetwork.SentToOthers.Count);
        World.Reset();
    }

    [Fact]
    public void HostWithoutARoomSendsTheSettingsOnJoiningWhenNoViewWaits()
    {
        World.Reset();
        PhotonNetwork.MasterClient.ActorNumber = -1;
        Plugin.Instance.mapSettings.enableRandomiser = true;
        var host = GenerationTests.Island();
        foreach (var view in host.GetComponentsInChildren<PhotonView>(true))
            view.ViewID = PhotonNetwork.AllocateViewID(false);
        World.Frames(1);

        PhotonNetwork.MasterClient.ActorNumber = 1;
        World.Make<NetworkConnector>("Network").OnJoinedRoom();
        Assert.Equal(JsonConvert.SerializeObject(Plugin.Instance.roomMapSettings), Sent("RPC_ReceiveMapSettings").parameters[0]);
        Assert.Empty((int[])Sent("RPC_ReceiveViewIDs").parameters[0]);
        World.Reset();
    }
}
