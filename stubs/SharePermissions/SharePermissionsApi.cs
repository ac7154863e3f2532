// A small working replacement for the SharePermissions mod's API (version 1): who its moderators
// are, its UI language and the hotkeys it has taken, all from state the host's side sets.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace SharePermissions
{
    public static class SharePermissionsApi
    {
        public const int ApiVersion = 1;

        // The host's side: the actors it counts as moderators, and the keys it has taken.
        public static readonly HashSet<int> Moderators = new HashSet<int>();
        public static readonly HashSet<KeyCode> TakenHotkeys = new HashSet<KeyCode>();

        // The language its own UI is set to, as a locale code; empty for none.
        public static string UiLanguage = "";

        public static bool LocalIsModerator =>
            PhotonNetwork.LocalPlayer != null && IsModeratorActor(PhotonNetwork.LocalPlayer.ActorNumber);

        public static bool IsModeratorActor(int actorNumber) => Moderators.Contains(actorNumber);

        public static bool IsHotkeyTaken(KeyCode key) => TakenHotkeys.Contains(key);
    }
}
