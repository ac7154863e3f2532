using System.Collections.Generic;
using LobbyReactions.Players;
using Photon.Pun;
using Photon.Realtime;

namespace LobbyReactions.Net.Commands;

/// <summary>
/// The room-wide order to show a reaction: <see cref="Broadcast"/> host-side and <see cref="Handle"/>
/// peer-side.
/// </summary>
internal static class ShowCommand
{
	/// <summary>
	/// Tells the other members of the room to show a reaction for an actor.
	/// </summary>
	internal static void Broadcast(int actor, string id)
	{
		WireClient.SendTo(ReceiverGroup.Others, Wire.Show, actor, id);
	}

	/// <summary>
	/// The scratch list of older actors <see cref="TellOlder"/> sends to.
	/// </summary>
	private static readonly List<int> older = new List<int>();

	/// <summary>
	/// One Show sent directly to the older actors of the room, the reacting actor excluded.
	/// </summary>
	internal static void TellOlder(int actor, string id)
	{
		WireClient.Session.CopyOlderUsers(WireClient.LocalActor, older);
		// The reacting actor already played its own reaction, so it is not sent it again.
		older.Remove(actor);
		// With nobody older left, no event is raised at all.
		if (older.Count == 0)
		{
			return;
		}
		WireClient.SendToActors(older.ToArray(), Wire.Show, actor, id);
	}

	/// <summary>Applies a Show when the session takes it.</summary>
	internal static void Handle(object[] args)
	{
		// This is the reacting actor the master named, not the event's sender. Parse already
		// checked that it is an int.
		var sender = (int)args[0];
		var id = Wire.NormalizeCode(args[1] as string);
		var player = PhotonNetwork.CurrentRoom?.GetPlayer(sender);
		if (!WireClient.Session.TakesShow(sender, player is not null, WireClient.LocalActor, WireClient.MasterActor, id))
		{
			return;
		}
		Reactions.Show(sender, id);
	}
}
