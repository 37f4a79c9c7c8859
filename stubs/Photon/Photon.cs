// Stand-in for Photon PUN and its server. "The network" is this one process: an RPC whose target
// includes the local client runs the [PunRPC] method on the view's GameObject at once; what goes to
// the other players (only while in a room) is kept in PhotonNetwork.SentToOthers, as the server
// would relay it, and Deliver hands one such message to this client as if it came from the room.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber = -1;
    }
}

namespace Photon.Pun
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

    public class RpcMessage
    {
        public PhotonView view;
        public string methodName;
        public RpcTarget target;
        public object[] parameters;

        /// <summary>Runs the message on this client, as the server's relay would.</summary>
        public void Deliver()
        {
            foreach (var b in view.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                var m = b.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m != null && m.GetCustomAttribute<PunRPC>() != null) m.Invoke(b, parameters);
            }
        }
    }

    public class PhotonView : MonoBehaviour
    {
        public int ViewID;

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            var message = new RpcMessage { view = this, methodName = methodName, target = target, parameters = parameters };
            bool toSelf = target is RpcTarget.All or RpcTarget.AllBuffered or RpcTarget.AllViaServer or RpcTarget.AllBufferedViaServer
                || (target == RpcTarget.MasterClient && PhotonNetwork.IsMasterClient);
            if (PhotonNetwork.InRoom && !(target == RpcTarget.MasterClient && PhotonNetwork.IsMasterClient))
                PhotonNetwork.SentToOthers.Add(message);
            if (toSelf) message.Deliver();
        }
    }

    public static class PhotonNetwork
    {
        public static bool IsMasterClient = true;
        public static Realtime.Player MasterClient = new();
        public static int lastUsedViewID = 1000;
        public static readonly List<RpcMessage> SentToOthers = new();

        public static bool InRoom => MasterClient.ActorNumber != -1;
        public static int AllocateViewID(bool sceneObject) => ++lastUsedViewID;
    }
}
