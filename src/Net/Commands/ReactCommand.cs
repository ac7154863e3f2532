using LobbyReactions.Core;
using LobbyReactions.Players;
using LobbyReactions.UI;
using Photon.Pun;
using Photon.Realtime;

namespace LobbyReactions.Net.Commands;

/// <summary>
/// A client asking the host to show a reaction: <see cref="Send"/> peer-side and
/// <see cref="Handle"/> host-side, where the request is judged against the host's own mode.
/// </summary>
internal static class ReactCommand
{
	/// <summary>Asks the host to show a reaction for this client.</summary>
	/// <returns><c>true</c> when the request left.</returns>
	internal static bool Send(string code)
	{
		return WireClient.SendTo(ReceiverGroup.MasterClient, Wire.React, code);
	}

	/// <summary>
	/// The host's side of it: the session decides whether the requester may show the reaction, and if
	/// so the host orders the room to show it and shows it itself.
	/// </summary>
	internal static void Handle(int sender, object[] args)
	{
		// The code is normalized once, so the form that is judged is the same one broadcast and
		// shown.
		var code = Wire.NormalizeCode(args[0] as string);
		var mode = ModeCommand.HostMode;
		// Moderator standing only counts under HostAndModerators; under any other mode it is
		// false.
		var senderIsMod = mode == ReactionsMode.HostAndModerators
			&& SharePermissionsBridge.IsModeratorActor(sender);
		// A sender who is no longer in the room is passed on as such, for the session to judge.
		var inRoom = PhotonNetwork.CurrentRoom?.GetPlayer(sender) != null;
		if (!WireClient.Session.TakeSticker(sender, inRoom, WireClient.LocalActor, mode, false, senderIsMod,
			code, WireClient.Now))
		{
			return;
		}
		ShowCommand.Broadcast(sender, code);
		Reactions.Show(sender, code);
	}
}
