using LobbyReactions.Core;
using LobbyReactions.UI;
using Photon.Pun;
using Photon.Realtime;

namespace LobbyReactions.Net.Commands;

/// <summary>
/// The command that announces a client's version and what it implements.
/// </summary>
internal static class HelloCommand
{
	/// <summary>
	/// The owed announcement, when there is one, raised to the whole room.
	/// </summary>
	internal static void SendOwed()
	{
		var session = WireClient.Session;
		if (!session.HelloOwed)
		{
			return;
		}
		// Raised to All, so this client also hears its own Hello come back.
		var raised = WireClient.SendTo(ReceiverGroup.All, Wire.Hello,
			Wire.HelloArgs(Plugin.Version));
		// Only a real send settles it; otherwise the next tick tries again.
		if (!raised)
		{
			return;
		}

		session.HelloSent();
		// This client knows what this client implements.
		session.NoteHello(WireClient.LocalActor, true);
	}

	/// <summary>
	/// Tells one actor our Hello directly — the answer given to an arrival
	/// (<c>WireClient.OnPlayerEnteredRoom</c>).
	/// </summary>
	internal static void SendTo(int actor)
	{
		WireClient.SendToActor(actor, Wire.Hello, Wire.HelloArgs(Plugin.Version));
	}

	/// <summary>A Hello heard: the sender's capability is noted, and a master answers another client's Hello with its mode.</summary>
	internal static void Handle(int sender, bool fromSelf, object[] args)
	{
		// Noted for every Hello, our own included. A Hello without a features arg notes the sender
		// as not sending stickers.
		WireClient.Session.NoteHello(sender, Wire.HelloSendsStickers(args));

		// Our own Hello's echo is excluded, so a master answers only the Hellos of other clients.
		if (!fromSelf && PhotonNetwork.IsMasterClient)
		{
			ModeCommand.Ask();
		}
	}

}
