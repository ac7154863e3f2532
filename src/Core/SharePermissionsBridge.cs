namespace LobbyReactions.Core
{
    using System;
    using System.Reflection;

    using UnityEngine;

    // The live link to SharePermissions: found once by assembly name, graded by BridgeRules and read
    // through SharePermissionsApiBinding. Every answer is false or "" unless the API is usable.
    internal static class SharePermissionsBridge
    {
        private const string AssemblyName = "SharePermissions";

        private static bool resolved;
        private static SharePermissionsApiBinding binding;
        private static bool failureLogged;

        internal static bool StoodDown { get; private set; }

        internal static BridgeVerdict Verdict { get; private set; }

        // Usable, and no call into it has failed since.
        internal static bool Usable => Verdict == BridgeVerdict.Usable && binding != null && !Failed();

        internal static void Resolve()
        {
            if (resolved)
            {
                return;
            }
            resolved = true;

            Assembly found = null;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.GetName().Name == AssemblyName)
                {
                    found = assembly;
                    break;
                }
            }

            BridgeProbe probe = BridgeRules.Probe(found);
            Verdict = BridgeRules.Resolve(probe.Present, probe.ApiVersion);
            StoodDown = BridgeRules.ShouldStandDown(probe.StaleWheel);
            if (StoodDown)
            {
                Plugin.Logger.LogWarning("SharePermissions brings its own reaction wheel: LobbyReactions stands down (no wheel, no wire).");
                return;
            }
            if (Verdict == BridgeVerdict.Usable)
            {
                binding = SharePermissionsApiBinding.Bind(probe.Api, out string missing);
                if (binding == null)
                {
                    Verdict = BridgeVerdict.Failed;
                    Plugin.Logger.LogWarning($"SharePermissions' API has no usable {missing}");
                }
            }

            string why = BridgeRules.Why(Verdict);
            if (BridgeRules.IsWarning(Verdict))
            {
                Plugin.Logger.LogWarning(why);
            }
            else
            {
                Plugin.Logger.LogInfo(why);
            }
        }

        internal static bool IsModeratorActor(int actor) => Usable && binding.IsModeratorActor(actor);

        internal static bool LocalIsModerator => Usable && binding.LocalIsModerator();

        internal static string UiLanguage => Usable ? binding.UiLanguage() : "";

        internal static bool IsHotkeyTaken(KeyCode key) => Usable && binding.IsHotkeyTaken((int)key);

        // A call that threw leaves the binding failed: said once, the next time the bridge is asked,
        // and every answer is the default from then on.
        private static bool Failed()
        {
            if (!binding.Failed)
            {
                return false;
            }
            if (!failureLogged)
            {
                failureLogged = true;
                Plugin.Logger.LogWarning(BridgeRules.Why(BridgeVerdict.Failed)
                    + $" ({binding.FailedMember} threw {binding.Failure?.GetType().Name}: {binding.Failure?.Message})");
            }
            return true;
        }
    }
}
