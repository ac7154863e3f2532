// Stand-in for Photon PUN 2 (Photon.Pun, Photon.Realtime, ExitGames.Client.Photon): one room on this
// machine. Events raised are recorded and delivered where Photon would deliver them; the host's side
// (RoomHost) joins the room, lets peers arrive, leave and send, and switches the master.
using System;
using System.Collections.Generic;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
    }

    public struct SendOptions
    {
        public bool Reliability;

        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
    }

    public class EventData
    {
        public byte Code;
        public int Sender;
        public object CustomData;
    }
}

namespace Photon.Realtime
{
    public enum ReceiverGroup : byte
    {
        Others = 0,
        All = 1,
        MasterClient = 2,
    }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
        public int[] TargetActors;
    }

    public class Player
    {
        public Player(int actorNumber)
        {
            ActorNumber = actorNumber;
        }

        public int ActorNumber { get; }

        public bool IsMasterClient => Pun.PhotonNetwork.MasterClient == this;
    }

    public class Room
    {
        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();

        public Player GetPlayer(int id) => Players.TryGetValue(id, out Player player) ? player : null;
    }

    public class FriendInfo
    {
    }

    public interface IOnEventCallback
    {
        void OnEvent(ExitGames.Client.Photon.EventData photonEvent);
    }

    public interface IMatchmakingCallbacks
    {
        void OnFriendListUpdate(List<FriendInfo> friendList);
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }
}

namespace Photon.Pun
{
    using ExitGames.Client.Photon;

    public static class PhotonNetwork
    {
        internal static readonly List<object> Targets = new List<object>();

        public static Room CurrentRoom { get; internal set; }
        public static Player LocalPlayer { get; internal set; }
        public static Player MasterClient { get; internal set; }
        public static bool InRoom => CurrentRoom != null;
        public static bool IsMasterClient => InRoom && MasterClient == LocalPlayer;

        public static void AddCallbackTarget(object target)
        {
            if (!Targets.Contains(target))
            {
                Targets.Add(target);
            }
        }

        // Recorded for the host's side, and delivered to the local client when it is among the receivers.
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions,
            SendOptions sendOptions)
        {
            // Event codes are not checked here. PUN's RaiseEvent refuses codes of 200 and above
            // and returns false, while here only being out of a room makes it fail.
            if (!InRoom)
            {
                return false;
            }
            var options = raiseEventOptions ?? new RaiseEventOptions();
            RoomHost.Raised.Add((eventCode, eventContent, options));
            bool toSelf = options.TargetActors != null
                ? Array.IndexOf(options.TargetActors, LocalPlayer.ActorNumber) >= 0
                : options.Receivers == ReceiverGroup.All
                  || (options.Receivers == ReceiverGroup.MasterClient && IsMasterClient);
            // The sender's own copy reaches OnEvent at once, inside this call. In Photon that copy
            // comes back from the server and is handed out in a later dispatch.
            if (toSelf)
            {
                RoomHost.Deliver(LocalPlayer.ActorNumber, eventCode, eventContent);
            }
            return true;
        }

        internal static void Each<T>(Action<T> call)
        {
            foreach (object target in Targets.ToArray())
            {
                if (target is T typed)
                {
                    call(typed);
                }
            }
        }
    }

    public class PhotonView : MonoBehaviour
    {
        public int OwnerActorNr { get; set; }
        public int CreatorActorNr { get; set; }
    }

    // The host's side: the server and the other players of the one room.
    public static class RoomHost
    {
        // Every event the local client raised, in order.
        public static readonly List<(byte Code, object Content, RaiseEventOptions Options)> Raised =
            new List<(byte Code, object Content, RaiseEventOptions Options)>();

        // The local client joins a room as the given actor, with the master and the peers already there.
        public static void Join(int localActor, int masterActor, params int[] peers)
        {
            var room = new Room();
            room.Players[localActor] = new Player(localActor);
            foreach (int actor in peers)
            {
                room.Players[actor] = new Player(actor);
            }
            PhotonNetwork.CurrentRoom = room;
            PhotonNetwork.LocalPlayer = room.Players[localActor];
            PhotonNetwork.MasterClient = room.GetPlayer(masterActor);
            PhotonNetwork.Each<IMatchmakingCallbacks>(c => c.OnJoinedRoom());
        }

        // The local client leaves the room.
        public static void Leave()
        {
            PhotonNetwork.CurrentRoom = null;
            PhotonNetwork.MasterClient = null;
            PhotonNetwork.Each<IMatchmakingCallbacks>(c => c.OnLeftRoom());
        }

        public static void PeerEnters(int actor)
        {
            var player = new Player(actor);
            PhotonNetwork.CurrentRoom.Players[actor] = player;
            PhotonNetwork.Each<IInRoomCallbacks>(c => c.OnPlayerEnteredRoom(player));
        }

        public static void PeerLeaves(int actor)
        {
            Player player = PhotonNetwork.CurrentRoom.GetPlayer(actor);
            PhotonNetwork.CurrentRoom.Players.Remove(actor);
            PhotonNetwork.Each<IInRoomCallbacks>(c => c.OnPlayerLeftRoom(player));
        }

        public static void SwitchMaster(int actor)
        {
            Player player = PhotonNetwork.CurrentRoom.GetPlayer(actor);
            PhotonNetwork.MasterClient = player;
            PhotonNetwork.Each<IInRoomCallbacks>(c => c.OnMasterClientSwitched(player));
        }

        // A peer's event reaches the local client.
        public static void Deliver(int sender, byte code, object content)
        {
            var data = new EventData { Code = code, Sender = sender, CustomData = content };
            PhotonNetwork.Each<IOnEventCallback>(c => c.OnEvent(data));
        }
    }
}
