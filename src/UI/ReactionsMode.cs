namespace LobbyReactions.UI
{
    /// <summary>Who may react in the room, as the host sets it.</summary>
    internal enum ReactionsMode
    {
        /// <summary>
        /// In MayReact, Off and any unlisted value deny everyone.
        /// </summary>
        Off,
        HostOnly,
        HostAndModerators,
        Everyone,
    }

    /// <summary>Why the local seat cannot send a reaction now; None when it can.</summary>
    internal enum ReactRefusal
    {
        /// <summary>
        /// Zero, so a default value reads as "may send".
        /// </summary>
        None = 0,
        NotReady,
        Wait,
        Off,
        TeamOnly,
        HostOnly,
    }

    /// <summary>What HotkeyRules makes of the configured wheel key.</summary>
    internal enum WheelKeyVerdict
    {
        /// <summary>
        /// Zero, so a default verdict reads as usable.
        /// </summary>
        Usable = 0,
        Off,
        NotKeyboard,
        GameKey,
        SharePermissionsKey,
    }

    /// <summary>What one press of the wheel key does (WheelGate.OnKeyDown).</summary>
    internal enum WheelOpen
    {
        Nothing,
        KeyRefused,
        Opens,
        NotReady,
    }
}
