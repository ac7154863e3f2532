using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using LobbyReactions.UI;

namespace LobbyReactions.Net;

/// <summary>
/// The reactions wire: the event code and the layout of every message this mod sends and accepts, as
/// pure code with no Photon or Unity dependency.
/// </summary>
/// <remarks>
/// <para><b>Protocol.</b> An event is a Photon raise carrying <c>object[]</c> custom data: the
/// protocol version, then a command name, then the command's args. A receiver ignores a command it
/// does not know, so a later release can add commands without breaking an older one running
/// alongside it.</para>
/// <para><b>Trust.</b> A receiver hears a player only while Photon reports that player in the room.</para>
/// <para>The commands, and who sends what to whom:</para>
/// <list type="bullet">
/// <item>
/// <description><b>Hello</b> (all): a client tells the room its version and the features it
/// implements.</description>
/// </item>
/// <item>
/// <description><b>Mode</b> (others, sent by the master): the resolved room mode, together with the
/// actor numbers of the moderators when the mode is <i>HostAndModerators</i>.</description>
/// </item>
/// <item>
/// <description><b>React</b> (MasterClient): a request to play a reaction; the master decides whether
/// the requester may, and if so orders it with Show and plays it itself.</description>
/// </item>
/// <item>
/// <description><b>Show</b> (others, sent by the master): an order for every peer to play a reaction
/// for an actor.</description>
/// </item>
/// <item>
/// <description><b>Sticker</b> (others): a client tells the room it played a reaction; each receiver
/// checks it, and the master also passes it on with Show to the older actors of the room.</description>
/// </item>
/// </list>
/// </remarks>
internal static class Wire
{
	/// <summary>The Photon event code this mod raises.</summary>
	internal const byte EventCode = 173;

	/// <summary>The protocol version every event carries as its first element.</summary>
	internal const int Protocol = 1;

	/// <summary>The most elements an accepted event may carry.</summary>
	internal const int MaxPayloadLength = 64;

	/// <summary>The longest any incoming string (a command name, a reaction id) may be.</summary>
	internal const int MaxStringLength = 128;

	// ---------------------------------------------------------------- commands

	/// <summary>A client's greeting: its version and its features.</summary>
	internal const string Hello = "Hello";

	/// <summary>The resolved room mode and its moderators.</summary>
	internal const string Mode = "Mode";

	/// <summary>A peer asking the master to play a reaction.</summary>
	internal const string React = "React";

	/// <summary>A room-wide order for every peer to play a reaction.</summary>
	internal const string Show = "Show";

	/// <summary>A client's word that it has played a reaction itself.</summary>
	internal const string Sticker = "Sticker";

	/// <summary>The feature token a capable client names in its Hello.</summary>
	internal const string StickerFeature = "sticker";

	/// <summary>The element the protocol's number is in.</summary>
	private const int ProtocolIndex = 0;

	/// <summary>The element a command's name is in: after the protocol, before its args.</summary>
	private const int CommandIndex = 1;

	/// <summary>The fewest elements any command has: its protocol's number and its name, args optional.</summary>
	private const int MinElements = 2;

	/// <summary>The element a command's args start at.</summary>
	private const int ArgsStart = 2;

	/// <summary>The fewest args a Hello carrying features has.</summary>
	private const int FeaturedHelloArgs = 3;

	/// <summary>What we serialize: the protocol's number, then the command, then its args.</summary>
	internal static object[] Build(string command, params object[] args)
	{
		// For Build("Show", 5, "wave") this gives [1, "Show", 5, "wave"].
		var data = new object[MinElements + args.Length];
		data[ProtocolIndex] = Protocol;
		data[CommandIndex] = command;
		args.CopyTo(data, ArgsStart);
		return data;
	}

	// ---------------------------------------------------------------- commands

	/// <summary>
	/// Hello's args: the protocol, the version, then the features. The features name what this
	/// client implements, so capability crosses the wire in something a peer can read.
	/// </summary>
	internal static object[] HelloArgs(string modVersion)
	{
		// The protocol is repeated as the first arg because Hello's leading kinds are Int then
		// String. The features go in the third arg as a comma-separated string.
		return new object[] { Protocol, modVersion, StickerFeature };
	}

	/// <summary>
	/// Whether a Hello's features name the one this version acts on: a feature this version does not
	/// know is not read.
	/// </summary>
	internal static bool HelloSendsStickers(object[] helloArgs)
	{
		// The features sit at index 2. A two-arg Hello from a build without features reads as not
		// sending stickers.
		if (helloArgs.Length < FeaturedHelloArgs || helloArgs[FeaturedHelloArgs - 1] is not string features)
		{
			return false;
		}
		foreach (var feature in features.Split(','))
		{
			// Tokens are trimmed and compared case-sensitively, so "sticker, x" counts and
			// "Sticker" does not.
			if (feature.Trim() == StickerFeature)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Why an event was refused, kept as a type so the decision is reachable without reading the log.
	/// The text is produced from this by <see cref="Why"/>.
	/// </summary>
	internal enum WireError
	{
		/// <summary>The event was well formed.</summary>
		None,

		/// <summary>Not <c>object[]</c> data at all.</summary>
		NotAnArray,

		/// <summary>Too short to be anything: under the protocol then a command.</summary>
		TooShort,

		/// <summary>Longer than the most this version accepts.</summary>
		TooLong,

		/// <summary>The protocol number is missing or older than this version's.</summary>
		WrongProtocol,

		/// <summary>A protocol newer than this version's, whose other elements cannot be read.</summary>
		NewerProtocol,

		/// <summary>No usable command name.</summary>
		BadCommand,

		/// <summary>An element that is not an int or a bounded string.</summary>
		BadElement,

		/// <summary>A command this version does not implement.</summary>
		UnknownCommand,

		/// <summary>A command with fewer args than it takes.</summary>
		TooFewArgs,

		/// <summary>One of a command's args is not the kind it takes.</summary>
		BadArg,
	}

	/// <summary>
	/// Reads a received event's custom data into a command and its args, or says why it is no
	/// command this version can take. An extra trailing element is ignored, and a command this
	/// version does not know is refused whole — see <see cref="LeadingArgs"/>, which is the whole
	/// per-command rule. <see cref="ShouldLog(WireError)"/> says which failures earn a warning.
	/// </summary>
	internal static WireError Parse(object customData, out string command, out object[] args)
	{
		command = "";
		args = Array.Empty<object>();

		if (customData is not object[] data)
		{
			return WireError.NotAnArray;
		}

		// Checked before data[0] is read, so an empty array cannot throw.
		if (data.Length == 0)
		{
			return WireError.TooShort;
		}

		// The protocol is read before the length is checked. A lone [2] grades NewerProtocol and a
		// lone [1] grades TooShort.
		if (data[0] is not int protocol || protocol < Protocol)
		{
			return WireError.WrongProtocol;
		}

		// A newer protocol is refused before anything else is read, since its layout may differ.
		if (protocol > Protocol)
		{
			return WireError.NewerProtocol;
		}

		if (data.Length < MinElements)
		{
			return WireError.TooShort;
		}

		if (data.Length > MaxPayloadLength)
		{
			return WireError.TooLong;
		}
		if (data[CommandIndex] is not string name || name.Length == 0 || name.Length > MaxStringLength)
		{
			return WireError.BadCommand;
		}

		// Trailing extras are checked here too, so even an arg no command reads must be an int or
		// a bounded string.
		for (var i = ArgsStart; i < data.Length; i++)
		{
			if (!IsElement(data[i]))
			{
				return WireError.BadElement;
			}
		}

		// The lookup is ordinal and case-sensitive, so "hello" is an unknown command.
		if (!LeadingArgs.TryGetValue(name, out Kind[] kinds))
		{
			return WireError.UnknownCommand;
		}
		// For example, [1, "Show", 5] carries one arg where Show takes two, so it grades
		// TooFewArgs.
		if (data.Length - ArgsStart < kinds.Length)
		{
			return WireError.TooFewArgs;
		}

		for (var i = 0; i < kinds.Length; i++)
		{
			// Only the leading args are typed. Anything after them only had to pass IsElement.
			if (kinds[i] == Kind.Int ? data[ArgsStart + i] is not int : data[ArgsStart + i] is not string)
			{
				return WireError.BadArg;
			}
		}

		// Args drop the protocol and the command, so args[0] is the command's first arg.
		var rest = new object[data.Length - ArgsStart];
		for (var i = 0; i < rest.Length; i++)
		{
			rest[i] = data[ArgsStart + i];
		}

		command = name;
		args = rest;
		return WireError.None;
	}

	/// <summary>Whether a refused event is worth the warning: an unknown command and a newer
	/// protocol are not.</summary>
	internal static bool ShouldLog(WireError error) => error switch
	{
		WireError.None or WireError.UnknownCommand or WireError.NewerProtocol => false,
		WireError.NotAnArray or WireError.TooShort or WireError.TooLong or WireError.WrongProtocol
			or WireError.BadCommand or WireError.BadElement or WireError.TooFewArgs or WireError.BadArg
			=> true,
		_ => true,
	};

	/// <summary>Whether <paramref name="customData"/> is one of this version's commands, carrying the
	/// args that command takes.</summary>
	internal static bool TryParse(object customData, [NotNullWhen(true)] out string command, [NotNullWhen(true)] out object[] args)
		=> Parse(customData, out command, out args) == WireError.None;

	/// <summary>Whether an element is one this format would have written: an int, or a string of at
	/// most <see cref="MaxStringLength"/> characters.</summary>
	private static bool IsElement(object element) => element is int || element is string s && s.Length <= MaxStringLength;

	/// <summary>The sentence a logged refusal is given.</summary>
	internal static string Why(WireError error) => error switch
	{
		WireError.None => "well formed",
		WireError.NotAnArray => "not an array",
		WireError.TooShort => "shorter than [protocol, command]",
		WireError.TooLong => $"more than {MaxPayloadLength} elements",
		WireError.WrongProtocol => $"not protocol {Protocol}",
		WireError.NewerProtocol => $"a protocol newer than {Protocol}",
		WireError.BadCommand => "no command name",
		WireError.BadElement => $"an element that is not an int or a string of at most {MaxStringLength} characters",
		WireError.UnknownCommand => "a command this version does not know",
		WireError.TooFewArgs => "too few args for its command",
		WireError.BadArg => "an arg of the wrong kind for its command",
		_ => "an undefined refusal",
	};

	// ---------------------------------------------------------------- acceptance

	/// <summary>
	/// Whether a command is one this client acts on, from who sent it and who we are. Only a sender
	/// still in the room is heard.
	/// </summary>
	/// <remarks>
	/// <list type="bullet">
	/// <item>
	/// <description>A Hello is heard from anyone, including ourselves.</description>
	/// </item>
	/// <item>
	/// <description>A Mode or a Show comes from the MasterClient, never from ourselves, and is not
	/// taken by the master: it already applied what it ordered.</description>
	/// </item>
	/// <item>
	/// <description>A React is taken by the MasterClient alone, and never from ourselves.</description>
	/// </item>
	/// <item>
	/// <description>A Sticker is taken from anyone but ourselves: we play our own at click time.</description>
	/// </item>
	/// </list>
	/// </remarks>
	internal static bool Accepts(string command, bool senderInRoom, bool senderIsMaster, bool fromSelf,
		bool localIsMaster) => senderInRoom && command switch
	{
		Hello => true,

		Mode or Show => senderIsMaster && !fromSelf && !localIsMaster,

		React => localIsMaster && !fromSelf,

		Sticker => !fromSelf,

		_ => false,
	};

	// ---------------------------------------------------------------- payloads

	/// <summary>
	/// The args the room's Mode carries: the mode as a name (<see cref="ModeName"/>), and a
	/// comma-joined list of the moderators' actor numbers, or empty.
	/// </summary>
	/// <remarks>
	/// The list is filled only when the mode is <c>HostAndModerators</c>, and only while it fits the
	/// longest a string element may be (see <see cref="IsElement"/>); past that the rest is dropped.
	/// Numbers that are not positive, and repeats, are left out.
	/// </remarks>
	internal static object[] ModeArgs(ReactionsMode mode, IEnumerable<int> moderators)
	{
		// For HostAndModerators over [12, 7, 12, -1, 305] this yields "12,7,305". The repeat and
		// the non-positive number are skipped.
		var joined = new StringBuilder();
		if (mode == ReactionsMode.HostAndModerators)
		{
			var seen = new HashSet<int>();
			foreach (var actor in moderators)
			{
				if (actor <= 0 || !seen.Add(actor))
				{
					continue;
				}
				var text = actor.ToString(CultureInfo.InvariantCulture);
				// The comma is counted only when something precedes it. The first number that
				// would pass 128 characters ends the list, and shorter numbers after it are not
				// tried.
				if (joined.Length + (joined.Length > 0 ? 1 : 0) + text.Length > MaxStringLength)
				{
					break;
				}
				if (joined.Length > 0)
				{
					joined.Append(',');
				}
				joined.Append(text);
			}
		}
		// Every mode but HostAndModerators sends an empty list.
		return new object[] { ModeName(mode), joined.ToString() };
	}

	/// <summary>
	/// The actor numbers a Mode's list names — positive, deduplicated, in the order the host wrote them.
	/// </summary>
	internal static List<int> ReadModerators(object[] modeArgs)
	{
		var moderators = new List<int>();
		// A missing or non-string list reads as no moderators.
		if (modeArgs.Length < 2 || modeArgs[1] is not string list)
		{
			return moderators;
		}
		foreach (var part in list.Split(','))
		{
			// NumberStyles.None takes digits only, so "-3", "+3" and "3.0" are skipped. A number
			// past int.MaxValue fails to parse and is skipped too.
			if (int.TryParse(part.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var actor)
				&& actor > 0 && !moderators.Contains(actor))
			{
				// A list that came through Parse is at most 128 characters, so at most 65 parts,
				// and the linear Contains stays small.
				moderators.Add(actor);
			}
		}
		return moderators;
	}

	/// <summary>A mode's name on the wire.</summary>
	/// <remarks>
	/// A name, never a number, so two builds whose enum order differs still agree
	/// (<see cref="ReadMode"/>).
	/// </remarks>
	internal static string ModeName(ReactionsMode mode) => mode switch
	{
		ReactionsMode.Off => "Off",
		ReactionsMode.HostOnly => "HostOnly",
		ReactionsMode.HostAndModerators => "HostAndModerators",
		ReactionsMode.Everyone => "Everyone",
		_ => "Off",
	};

	/// <summary>
	/// Reads a mode's name off the wire back to a mode; an unknown name reads as <c>Off</c>.
	/// </summary>
	internal static ReactionsMode ReadMode(string? name) => (name ?? "").Trim() switch
	{
		"Off" => ReactionsMode.Off,
		"HostOnly" => ReactionsMode.HostOnly,
		"HostAndModerators" => ReactionsMode.HostAndModerators,
		"Everyone" => ReactionsMode.Everyone,
		_ => ReactionsMode.Off,
	};

	// ---------------------------------------------------------------- reaction ids

	/// <summary>Reaction ids are case-insensitive; this is the list's spelling of one.</summary>
	internal static string NormalizeCode(string? code) => (code ?? "").Trim().ToLowerInvariant();

	/// <summary>What kind of value a command's first args are: an int, or a string.</summary>
	private enum Kind
	{
		/// <summary>
		/// Parse treats any Kind other than Int as String.
		/// </summary>
		Int,
		String,
	}

	/// <summary>Every command this version implements.</summary>
	internal static readonly IReadOnlyList<string> Commands = new[] { Hello, Mode, React, Show, Sticker };

	/// <summary>The kinds each of a command's leading args is, in order: the command's whole fixed
	/// shape as the receive side checks it. A command absent from this is one this version does not
	/// know.</summary>
	private static readonly Dictionary<string, Kind[]> LeadingArgs = new(StringComparer.Ordinal)
	{
		[Hello] = new[] { Kind.Int, Kind.String },
		[Mode] = new[] { Kind.String },
		[React] = new[] { Kind.String },
		[Show] = new[] { Kind.Int, Kind.String },
		[Sticker] = new[] { Kind.String },
	};
}
