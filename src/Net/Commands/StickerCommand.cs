using LobbyReactions.Core;
using LobbyReactions.Players;
using LobbyReactions.UI;
using Photon.Pun;
using Photon.Realtime;

namespace LobbyReactions.Net.Commands;

/// <summary>
/// A client's word that it played a reaction on its own, raised to the other members of the room.
/// Each receiver judges it under the room's mode; the master also passes it on to the older actors
/// of the room (<see cref="ShowCommand.TellOlder"/>).
/// </summary>
internal static class StickerCommand
{
	/// <summary>
	/// Tells the other members of the room that this client played a reaction.
	/// </summary>
	/// <returns><c>true</c> when the event left.</returns>
	internal static bool Send(string code)
	{
		return WireClient.SendTo(ReceiverGroup.Others, Wire.Sticker, code);
	}

	/// <summary>
	/// A peer's reaction heard: judged under the mode this client holds for the room, and shown when
	/// taken. The master reads moderators from SharePermissions; a peer reads them from the master's
	/// Mode.
	/// </summary>
	internal static void Handle(int sender, object[] args)
	{
		var session = WireClient.Session;
		var isMaster = PhotonNetwork.IsMasterClient;

		// Whether this sender may send a direct reaction is checked before any arg is read.
		if (!session.TakesDirect(sender, isMaster, WireClient.MasterActor))
		{
			return;
		}
		var id = Wire.NormalizeCode(args[0] as string);
		var player = PhotonNetwork.CurrentRoom?.GetPlayer(sender);
		var mode = session.ModeFor(isMaster, ModeCommand.HostMode, WireClient.MasterActor);
		var senderIsMaster = player != null && player.IsMasterClient;
		// The master is never counted as a moderator; it stands as host on its own.
		var senderIsMod = mode == ReactionsMode.HostAndModerators
			&& !senderIsMaster
			&& (isMaster ? SharePermissionsBridge.IsModeratorActor(sender) : session.HeardModerator(sender));
		if (!session.TakeSticker(sender, player != null, WireClient.LocalActor, mode, senderIsMaster,
			senderIsMod, id, WireClient.Now))
		{
			return;
		}
		if (isMaster)
		{
			// This only runs after the session took the sticker, so a refused sticker is never
			// passed on.
			ShowCommand.TellOlder(sender, id);
		}
		Reactions.Show(sender, id);
	}
}
