/*
 * Runs after the master joins a room with a quick-save load pending. It allocates Photon view IDs
 * for views queued while there was no room, clears the pending flag, then sends the room map
 * settings followed by the IDs to clients.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace PEAK_AIO.TerrainGeneration
{
    class NetworkConnectorPatches
    {
        [HarmonyPatch(typeof(NetworkConnector), "OnJoinedRoom")]
        private static class OnJoinedRoomPatch
        {
            static void Postfix(NetworkConnector __instance)
            {
                if (!Photon.Pun.PhotonNetwork.IsMasterClient || !Plugin.loadingQuickSave)
                    return;

                if (Plugin.viewIDsToSend == null)
                    Plugin.viewIDsToSend = new List<int>();

                for (int i = 0; i < Plugin.viewsRequiringIDs.Count; i++)
                {
                    // Views that already have a non-zero ID are skipped, so none is allocated
                    // twice.
                    if (Plugin.viewsRequiringIDs[i].ViewID == 0 && Photon.Pun.PhotonNetwork.IsMasterClient)
                    {
                        int id = Photon.Pun.PhotonNetwork.AllocateViewID(false);
                        Plugin.viewsRequiringIDs[i].ViewID = id;
                        Plugin.viewIDsToSend.Add(id);
                    }
                }

                Plugin.loadingQuickSave = false;
                Plugin.SyncWithClients(Plugin.Instance.roomMapSettings);
                Plugin.Instance.SendViewIDsToClients(Plugin.viewIDsToSend);
            }
        }
    }
}
