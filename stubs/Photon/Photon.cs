/*
 * Stand-in for Photon (PUN, Realtime and the client's Hashtable), written from how the plug-in and
 * its host call it. There is no network: the host opens one room in which this client is the
 * master, remote players join it by the host's hand, and an RPC reaches this client only.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object> { }
}

namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber { get; internal set; }
        public string NickName { get; internal set; }
        public bool IsLocal { get; internal set; }
        public Hashtable CustomProperties { get; } = new Hashtable();

        /// <summary>Merges the given keys into the player's properties.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            foreach (var kv in propertiesToSet) CustomProperties[kv.Key] = kv.Value;
            return true;
        }
    }
}

namespace Photon.Pun
{
    using Photon.Realtime;

    public enum RpcTarget
    {
        All,
        Others,
        MasterClient
    }

    public static class PhotonNetwork
    {
        static readonly List<Player> Players = new List<Player>();

        public static Player LocalPlayer { get; } = new Player { ActorNumber = 1, NickName = "local", IsLocal = true };
        public static bool InRoom { get; private set; }
        public static Player MasterClient { get; private set; }
        public static bool IsMasterClient => InRoom && MasterClient == LocalPlayer;
        public static Player[] PlayerList => InRoom ? Players.ToArray() : new Player[0];

        /// <summary>Opens a room with this client as its master.</summary>
        public static bool CreateRoom(string roomName)
        {
            if (InRoom) return false;
            InRoom = true;
            Players.Add(LocalPlayer);
            MasterClient = LocalPlayer;
            return true;
        }

        public static bool LeaveRoom()
        {
            InRoom = false;
            Players.Clear();
            MasterClient = null;
            return true;
        }

        public static bool SetMasterClient(Player masterClientPlayer)
        {
            MasterClient = masterClientPlayer;
            return true;
        }

        /// <summary>The host's way to let a remote player into the room, with its properties.</summary>
        public static Player JoinRemotePlayer(string nickName, Hashtable properties)
        {
            var p = new Player { ActorNumber = Players.Count + 1, NickName = nickName };
            p.SetCustomProperties(properties);
            Players.Add(p);
            return p;
        }

        public static void Destroy(GameObject targetGo) => UnityEngine.Object.Destroy(targetGo);
    }

    public class PhotonView : MonoBehaviour
    {
        /// <summary>True for a view that this client owns.</summary>
        public bool IsMine { get; set; }

        public static PhotonView Get(GameObject gameObj) => gameObj.GetComponent<PhotonView>();

        /// <summary>Calls the named method on this view's game object unless the target leaves
        /// this client out.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (target == RpcTarget.Others || (target == RpcTarget.MasterClient && !PhotonNetwork.IsMasterClient)) return;
            foreach (var c in gameObject.GetComponents<MonoBehaviour>())
            {
                var m = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m != null && m.GetParameters().Length == parameters.Length) m.Invoke(c, parameters);
            }
        }
    }
}
