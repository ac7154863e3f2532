using System.Collections.Generic;
using LobbyReactions.Core;
using LobbyReactions.UI;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace LobbyReactions.Net.Commands;

/// <summary>
/// The mode the room is on, as the master reads it and the room is told.
/// </summary>
/// <remarks>
/// The moderator list travels with the mode rather than after it, so a peer learns of a change of
/// moderators with the next Mode the master sends.
/// </remarks>
internal static class ModeCommand
{
	/// <summary>The moderators the master's Mode carries when the mode is HostAndModerators.</summary>
	private static readonly List<int> moderators = new List<int>();

	/// <summary>Throttles the log line for a changed mode.</summary>
	private static readonly LogThrottle<int> changeLog = new LogThrottle<int>(5f);

	/// <summary>
	/// This client's configured mode, with <c>HostAndModerators</c> falling back to <c>HostOnly</c>
	/// when SharePermissions cannot be used.
	/// </summary>
	internal static ReactionsMode HostMode =>
		BridgeRules.EffectiveMode(ModConfig.WhoCanReact?.Value ?? ReactionsMode.Everyone,
			SharePermissionsBridge.Usable);

	/// <summary>Asks for the mode to be sent, then sends it if it is due.</summary>
	internal static void Ask()
	{
		WireClient.Session.Pacer.Ask();
		Pump();
	}

	/// <summary>
	/// Sends the room the master's mode when the pacer says it is due.
	/// </summary>
	/// <remarks>
	/// The moderator list shipped with the mode is resolved here: the <i>other</i> actors of the room
	/// SharePermissions counts as moderators, and only under a mode that asks for them.
	/// </remarks>
	internal static void Pump()
	{
		if (!WireClient.InRoom || !PhotonNetwork.IsMasterClient)
		{
			return;
		}

		var pacer = WireClient.Session.Pacer;
		var mode = HostMode;
		var now = WireClient.Now;
		// The list is gathered before asking the pacer, so a change of moderators alone can make a
		// Mode due.
		GatherModerators(mode);
		if (!pacer.Due(mode, now, moderators))
		{
			return;
		}

		// Only a send that left is recorded with the pacer; a failed send stays due and is tried
		// again on the next Pump.
		if (WireClient.SendTo(ReceiverGroup.Others, Wire.Mode, Wire.ModeArgs(mode, moderators)))
		{
			pacer.Sent(mode, now, moderators);
		}
	}

	/// <summary>
	/// The actors of the room SharePermissions counts as moderators, ourselves excluded. Only under a
	/// mode that asks for them.
	/// </summary>
	private static void GatherModerators(ReactionsMode mode)
	{
		// Cleared first so that any other mode, or no room, ships an empty list rather than the
		// previous one.
		moderators.Clear();
		if (mode != ReactionsMode.HostAndModerators)
		{
			return;
		}
		var room = PhotonNetwork.CurrentRoom;
		if (room?.Players == null)
		{
			return;
		}
		var local = WireClient.LocalActor;
		foreach (var entry in room.Players)
		{
			// The master's own actor is never listed, only the other actors SharePermissions
			// names.
			if (entry.Key != local && SharePermissionsBridge.IsModeratorActor(entry.Key))
			{
				moderators.Add(entry.Key);
			}
		}
	}

	/// <summary>The room's mode and moderators as the master reports them.</summary>
	internal static void Handle(object[] args)
	{
		var heard = Wire.ReadMode(args[0] as string);
		// Logged only when the heard mode differs from the last one, under a single throttle key;
		// changes dropped by the throttle are counted into the next line.
		if (WireClient.Session.ModeHeard != heard && changeLog.TryTake(0, Time.realtimeSinceStartup, out var more))
		{
			Plugin.Logger.LogInfo($"The host's reactions mode: {Wire.ModeName(heard)}"
				+ (more > 0 ? $" ({more} more changes not logged)" : ""));
		}
		WireClient.Session.HearMode(heard, Wire.ReadModerators(args));
	}
}
