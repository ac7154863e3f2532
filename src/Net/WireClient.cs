using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using LobbyReactions.Core;
using LobbyReactions.Net.Commands;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace LobbyReactions.Net;

/// <summary>
/// The reactions wire client: raises this mod's events and hands the ones it receives to their
/// commands.
/// </summary>
/// <remarks>
/// Reactions travel as <c>OpRaiseEvent</c> with this mod's own event code (<see cref="Wire.EventCode"/>).
/// Who may react is the host's mode (<see cref="ModeCommand"/>), and the host judges every request
/// itself.
/// </remarks>
internal sealed class WireClient : IOnEventCallback, IInRoomCallbacks, IMatchmakingCallbacks
{
	/// <summary>The per-client half of the wire's promises; see <see cref="SessionRules"/>.</summary>
	internal static readonly SessionRules Session = new SessionRules();

	/// <summary>One throttle per sender for each of the two things we warn about: a peer repeating
	/// either should not be able to flood the log. Both live here so a departure clears both.</summary>
	private static readonly LogThrottle<int> RejectionLog = new LogThrottle<int>(SecondsWindow);

	/// <summary>
	/// SecondsWindow is a const, so using it in these initializers before its declaration is fine.
	/// </summary>
	private static readonly LogThrottle<int> FailureLog = new LogThrottle<int>(SecondsWindow);

	/// <summary>The window a repeated log line is dropped for.</summary>
	private const float SecondsWindow = 5f;

	/// <summary>
	/// This is null until Init installs the wire, and it stays null while the mod stands down. That
	/// makes InRoom false, so every send returns false.
	/// </summary>
	internal static WireClient? Instance { get; private set; }

	private WireClient()
	{
	}

	/// <summary>
	/// Installs the wire once. Idempotent: a re-entry would register a second callback target and
	/// double-deliver every event.
	/// </summary>
	internal static void Init()
	{
		if (Instance is not null)
		{
			return;
		}

		SharePermissionsBridge.Resolve();
		// Checked before Instance is set, so a stood-down mod registers no callbacks and a later
		// Init resolves again.
		if (SharePermissionsBridge.StoodDown)
		{
			// SharePermissions brings its own reaction wheel: this mod stays off the wire.
			return;
		}

		var client = new WireClient();
		// Set before the callback target is added and OnJoinedRoom runs, because Raise checks
		// InRoom, which needs Instance.
		Instance = client;
		PhotonNetwork.AddCallbackTarget(client);

		// Installed mid-session: act for the room we are already in.
		if (PhotonNetwork.InRoom)
		{
			client.OnJoinedRoom();
		}
	}

	/// <summary>Whether this client is currently connected to a Photon room.</summary>
	internal static bool InRoom => Instance is not null && PhotonNetwork.InRoom;

	/// <summary>Our actor number in the joined room, or <c>-1</c> when there is none.</summary>
	/// <remarks>
	/// Resolved at the call rather than captured, because an actor number belongs to one session.
	/// </remarks>
	internal static int LocalActor => Instance is null ? -1 : PhotonNetwork.LocalPlayer?.ActorNumber ?? -1;

	/// <summary>The MasterClient's actor number in the joined room, or <c>-1</c> when there is none.</summary>
	internal static int MasterActor => Instance is null ? -1 : PhotonNetwork.MasterClient?.ActorNumber ?? -1;

	/// <summary>The clock the wire's logic reads.</summary>
	/// <remarks>
	/// Unscaled, so pausing or a slowed frame rate does not stretch the wire's timing.
	/// </remarks>
	internal static float Now => Time.unscaledTime;

	/// <summary>Raises one of this mod's own events to the given receivers, stamped with its protocol.</summary>
	/// <returns><c>false</c> when nothing was sent.</returns>
	internal static bool SendTo(ReceiverGroup receivers, string command, params object[] args)
		=> Raise(command, args, new RaiseEventOptions { Receivers = receivers });

	/// <summary>Raises this mod's own event to exactly the given actor.</summary>
	internal static bool SendToActor(int actor, string command, params object[] args)
		=> Raise(command, args, new RaiseEventOptions { TargetActors = new[] { actor } });

	/// <summary>The same, for a set of actors.</summary>
	internal static bool SendToActors(int[] actors, string command, params object[] args)
		=> Raise(command, args, new RaiseEventOptions { TargetActors = actors });

	private static bool Raise(string command, object[] args, RaiseEventOptions options)
	{
		// Outside a room, or while stood down, nothing is raised and the caller sees false.
		if (!InRoom)
		{
			return false;
		}
		// Reliable: a dropped event is a lost reaction.
		return PhotonNetwork.RaiseEvent(Wire.EventCode, Wire.Build(command, args),
			options,
			SendOptions.SendReliable);
	}

	/// <summary>
	/// What the wire does once a tick: send an owed Hello, then let the master send its mode when due.
	/// </summary>
	internal static void Tick()
	{
		if (!InRoom)
		{
			return;
		}
		HelloCommand.SendOwed();
		ModeCommand.Pump();
	}

	/// <summary>
	/// Forgets the session's wire state and clears the log throttles.
	/// </summary>
	internal static void ResetSession(string reason)
	{
		if (Instance == null)
		{
			return;
		}
		Session.Reset(Now);
		// The throttles are cleared with the session, so a new room starts with a fresh allowance
		// per actor.
		RejectionLog.Clear();
		FailureLog.Clear();
		Plugin.Logger.LogDebug($"Reactions session reset ({reason})");
	}

	/// <summary>Receives this mod's events and hands them on, read through <see cref="Wire"/>.</summary>
	public void OnEvent(EventData photonEvent)
	{
		// Other events arriving on the same callback are passed over untouched.
		if (photonEvent.Code != Wire.EventCode)
		{
			return;
		}

		var sender = photonEvent.Sender;
		try
		{
			// Any exception from a command is contained here, so one bad event cannot escape into
			// Photon's event loop.
			Handle(sender, photonEvent.CustomData);
		}
		catch (Exception ex)
		{
			// A failure in our own handling: logged, throttled per sender, and not let spread further.
			if (FailureLog.TryTake(sender, Time.realtimeSinceStartup, out var dropped))
			{
				Plugin.Logger.LogError(
					$"Handling event {Wire.EventCode} from actor {sender} failed{Dropped(dropped)}: {ex}");
			}
		}
	}

	/// <summary>
	/// Reads one event and, if it is a command this client accepts, hands it to that command.
	/// </summary>
	private static void Handle(int sender, object? customData)
	{
		var error = Wire.Parse(customData, out var command, out var args);
		if (error != Wire.WireError.None)
		{
			// Say what was wrong, at most once per sender per window, so a mismatch between two
			// clients can be explained without logging every packet.
			if (Wire.ShouldLog(error) && RejectionLog.TryTake(sender, Time.realtimeSinceStartup, out var dropped))
			{
				Plugin.Logger.LogWarning(
					$"Malformed event {Wire.EventCode} from actor {sender} ({Wire.Why(error)}) - dropped{Dropped(dropped)}");
			}
			return;
		}

		var player = PhotonNetwork.CurrentRoom?.GetPlayer(sender);
		// Compared with the live local actor number, since that number changes with each session.
		var fromSelf = sender == LocalActor;
		// A null player means the sender is not in the room, which Accepts refuses for every
		// command.
		if (!Wire.Accepts(command, player != null, player != null && player.IsMasterClient, fromSelf,
			PhotonNetwork.IsMasterClient))
		{
			return;
		}

		// Accepts returned false for any command not listed here, so no default arm is needed.
		switch (command)
		{
			case Wire.Hello:
				HelloCommand.Handle(sender, fromSelf, args);
				break;
			case Wire.Mode:
				ModeCommand.Handle(args);
				break;
			case Wire.React:
				ReactCommand.Handle(sender, args);
				break;
			case Wire.Show:
				ShowCommand.Handle(args);
				break;
			case Wire.Sticker:
				StickerCommand.Handle(sender, args);
				break;
		}
	}

	/// <summary>The short annotation for a dropped-count, blank when nothing was dropped past the first.</summary>
	private static string Dropped(int dropped) => dropped > 0
		? $" (+{dropped} more from this actor in the last {SecondsWindow:0} s not logged)"
		: "";

	public void OnJoinedRoom()
	{
		try
		{
			// The session is started before the Hello, which only goes out while the session holds
			// one owed.
			Session.OnJoined(Now);
			RejectionLog.Clear();
			FailureLog.Clear();

			// Announce ourselves to the room.
			HelloCommand.SendOwed();
		}
		catch (Exception ex)
		{
			Plugin.Logger.LogError($"OnJoinedRoom failed: {ex}");
		}
	}

	/// <summary>
	/// Everything kept for a room is for a room that has ended once we leave it.
	/// </summary>
	public void OnLeftRoom()
	{
		try
		{
			ResetSession("left the room");
		}
		catch (Exception ex)
		{
			Plugin.Logger.LogError($"OnLeftRoom failed: {ex}");
		}
	}

	/// <summary>No friend list is fetched, so this never fires; declared only to satisfy the interface.</summary>
	public void OnFriendListUpdate(List<FriendInfo> friendList)
	{
	}

	// The rest of the interface: nothing to do.
	public void OnCreatedRoom()
	{
	}

	public void OnCreateRoomFailed(short returnCode, string message)
	{
	}

	public void OnJoinRoomFailed(short returnCode, string message)
	{
	}

	public void OnJoinRandomFailed(short returnCode, string message)
	{
	}

	/// <summary>
	/// A peer arrived: it is noted, and told our Hello directly.
	/// </summary>
	public void OnPlayerEnteredRoom(Player newPlayer)
	{
		if (newPlayer == null)
		{
			return;
		}
		try
		{
			Session.NoteJoined(newPlayer.ActorNumber, Now);
			// The arrival hears our Hello directly, since it missed the one raised to the room
			// earlier.
			HelloCommand.SendTo(newPlayer.ActorNumber);
		}
		catch (Exception ex)
		{
			Plugin.Logger.LogError($"OnPlayerEnteredRoom failed: {ex}");
		}
	}

	public void OnPlayerLeftRoom(Player otherPlayer)
	{
		if (otherPlayer == null)
		{
			return;
		}
		try
		{
			// Forgetting the departed actor in both throttles keeps them from growing with every
			// player who passes through.
			Session.Forget(otherPlayer.ActorNumber);
			RejectionLog.Forget(otherPlayer.ActorNumber);
			FailureLog.Forget(otherPlayer.ActorNumber);
		}
		catch (Exception ex)
		{
			Plugin.Logger.LogError($"OnPlayerLeftRoom failed: {ex}");
		}
	}

	/// <summary>
	/// The room's MasterClient changed: the session is told, and an owed Hello is sent.
	/// </summary>
	public void OnMasterClientSwitched(Player newMasterClient)
	{
		try
		{
			Session.OnMasterSwitched();
			// Sent now rather than on the next Tick, when the switch leaves a Hello owed.
			HelloCommand.SendOwed();
		}
		catch (Exception ex)
		{
			Plugin.Logger.LogError($"OnMasterClientSwitched failed: {ex}");
		}
	}

	public void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
	{
	}

	public void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
	{
	}
}
