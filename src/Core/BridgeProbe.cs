using System;
using System.Reflection;
using LobbyReactions.UI;

namespace LobbyReactions.Core;

/// <summary>
/// What SharePermissions looks like, read by reflection: whether it is loaded, whether it brings its
/// own reaction wheel, its API type and the API version it declares.
/// </summary>
internal readonly struct BridgeProbe
{
	/// <summary>The API type, when there is one.</summary>
	internal readonly Type Api;

	/// <summary>SharePermissions' assembly is loaded in this process.</summary>
	internal readonly bool Present;

	/// <summary>SharePermissions brings its own reaction wheel, so this mod stands down.</summary>
	internal readonly bool StaleWheel;

	/// <summary>
	/// The <c>int ApiVersion</c> constant, or null when there is no API to read one from.
	/// </summary>
	internal readonly int? ApiVersion;

	/// <summary>
	/// A probe for an absent assembly carries Present false, no wheel, a null Api and a null
	/// version.
	/// </summary>
	internal BridgeProbe(bool present, bool staleWheel, Type api, int? apiVersion)
	{
		Present = present;
		StaleWheel = staleWheel;
		Api = api;
		ApiVersion = apiVersion;
	}
}

/// <summary>
/// The rules for working beside SharePermissions, as pure code: the reflection names, how a probe is
/// graded, and what the mode falls back to.
/// </summary>
internal static class BridgeRules
{
	/// <summary>The only SharePermissions contract version this mod understands.</summary>
	internal const int SupportedApiVersion = 1;

	/// <summary>The reflection names, in one place.</summary>
	internal const string ApiTypeName = "SharePermissions.SharePermissionsApi";

	internal const string StaleWheelTypeName = "SharePermissions.UI.ReactionWheel";

	internal const string ApiVersionMember = "ApiVersion";

	internal const string IsModeratorActorMember = "IsModeratorActor";

	internal const string LocalIsModeratorMember = "LocalIsModerator";

	internal const string UiLanguageMember = "UiLanguage";

	internal const string IsHotkeyTakenMember = "IsHotkeyTaken";

	/// <summary>The type of the hotkey's key, by name.</summary>
	internal const string KeyCodeTypeName = "UnityEngine.KeyCode";

	/// <summary>
	/// What the probe found, graded: absent, present without a readable <c>ApiVersion</c>, present with
	/// a version this mod does not know, or usable.
	/// </summary>
	internal static BridgeVerdict Resolve(bool present, int? apiVersion)
	{
		// Presence is checked first, so an absent assembly grades Absent whatever version is
		// passed.
		if (!present)
		{
			return BridgeVerdict.Absent;
		}
		// A missing or unreadable constant grades NoApi, never OtherVersion.
		if (apiVersion is null)
		{
			return BridgeVerdict.NoApi;
		}
		// Any other number, higher or lower, grades OtherVersion. Resolve never yields Failed.
		if (apiVersion.Value != SupportedApiVersion)
		{
			return BridgeVerdict.OtherVersion;
		}
		return BridgeVerdict.Usable;
	}

	/// <summary>
	/// The stale wheel alone decides, whatever the API version reads.
	/// </summary>
	internal static bool ShouldStandDown(bool staleWheelPresent)
	{
		return staleWheelPresent;
	}

	/// <summary>
	/// What stands in for <see cref="ReactionsMode.HostAndModerators" /> when SharePermissions'
	/// moderator list cannot be read: <see cref="ReactionsMode.HostOnly" />.
	/// </summary>
	internal static ReactionsMode EffectiveMode(ReactionsMode mode, bool moderatorsKnown)
	{
		// Only HostAndModerators is downgraded. HostAndModerators with moderators unknown gives
		// HostOnly, while Everyone, HostOnly and Off pass through unchanged.
		return mode == ReactionsMode.HostAndModerators && !moderatorsKnown ? ReactionsMode.HostOnly : mode;
	}

	/// <summary>The status line shown on the mod's Options page: says what is in effect.</summary>
	internal static string Why(BridgeVerdict verdict)
	{
		// The discard arm is the text Failed gets.
		return verdict switch
		{
			BridgeVerdict.Usable => $"SharePermissions found (API {SupportedApiVersion}): \"Host and moderators\" means its moderators.",
			BridgeVerdict.Absent => "SharePermissions is not installed: \"Host and moderators\" acts as \"Host only\".",
			BridgeVerdict.NoApi =>
				"SharePermissions is installed but has no API for LobbyReactions (an older version): \"Host and moderators\" acts as \"Host only\" until it is updated.",
			BridgeVerdict.OtherVersion => $"SharePermissions offers an API version this LobbyReactions does not know (it knows {SupportedApiVersion}): \"Host and moderators\" acts as \"Host only\" until LobbyReactions is updated.",
			_ => "SharePermissions' API could not be used: \"Host and moderators\" acts as \"Host only\" for the rest of this session.",
		};
	}

	/// <summary>Whether the line nudges the host to change a setting — drawn emphasized.</summary>
	internal static bool IsWarning(BridgeVerdict verdict)
	{
		// NoApi, OtherVersion and Failed are emphasized. Usable and Absent need no action from the
		// host.
		return verdict is not (BridgeVerdict.Usable or BridgeVerdict.Absent);
	}

	/// <summary>
	/// Probes the loaded SharePermissions assembly, or reports it absent when
	/// <paramref name="sharePermissions" /> is <c>null</c>.
	/// </summary>
	internal static BridgeProbe Probe(Assembly? sharePermissions)
	{
		if (sharePermissions is null)
		{
			return new BridgeProbe(false, false, null!, null);
		}
		var stale = FindType(sharePermissions, StaleWheelTypeName) is not null;
		// When the API type is missing this is null despite the operator. ReadApiVersion turns a
		// null type into a null version, so the probe grades NoApi.
		var api = FindType(sharePermissions, ApiTypeName)!;
		return new BridgeProbe(true, stale, api, ReadApiVersion(api));
	}

	/// <summary>
	/// Looks a type up by name, or returns null when it is not there or cannot be loaded.
	/// </summary>
	private static Type? FindType(Assembly assembly, string name)
	{
		try
		{
			// throwOnError false covers a missing name; the catch covers a type that is found but
			// fails to load.
			return assembly.GetType(name, throwOnError: false);
		}
		catch (Exception)
		{
			return null;
		}
	}

	/// <summary>
	/// The <c>int ApiVersion</c> constant's value, or null when the type has no public static literal
	/// field of that name and type.
	/// </summary>
	internal static int? ReadApiVersion(Type api)
	{
		if (api is null)
		{
			return null;
		}
		try
		{
			var member = api.GetField(ApiVersionMember, BindingFlags.Public | BindingFlags.Static);
			// Only a const int counts, so a static readonly field or a property named ApiVersion
			// reads as null.
			if (member is null || !member.IsLiteral || member.FieldType != typeof(int))
			{
				return null;
			}
			return member.GetRawConstantValue() is int version ? version : null;
		}
		catch (Exception)
		{
			return null;
		}
	}
}
