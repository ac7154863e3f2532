namespace LobbyReactions.Core;

/// <summary>How SharePermissions was found, graded by <see cref="BridgeRules" />.</summary>
internal enum BridgeVerdict
{
	/// <summary>Not loaded; what an unresolved bridge reads.</summary>
	Absent = 0,

	/// <summary>Loaded, without a readable API version.</summary>
	NoApi,

	/// <summary>Loaded, with an API version this mod does not know.</summary>
	OtherVersion,

	/// <summary>Loaded, with the API version this mod knows.</summary>
	Usable,

	/// <summary>The API failed to bind, or threw.</summary>
	Failed,
}
