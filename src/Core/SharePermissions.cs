namespace LobbyReactions.Core
{
    using System;
    using System.Reflection;

    // Optional handshake with SharePermissions' API. Every member is located by its string
    // name, and the hotkey parameter type is matched by its full name, so no member is referenced at
    // compile time and a missing one cannot fail to load. This only READS from SharePermissions: it stays silent
    // whenever SharePermissions is absent, too old, or unable to answer.
    internal sealed class SharePermissionsApiBinding
    {
        private readonly Func<int, bool> isModeratorActor;
        private readonly Func<bool> localIsModerator;
        private readonly Func<string> uiLanguage;
        private readonly MethodInfo isHotkeyTaken;
        private readonly Type keyCodeType;

        private SharePermissionsApiBinding(Func<int, bool> isModeratorActor, Func<bool> localIsModerator,
                                           Func<string> uiLanguage, MethodInfo isHotkeyTaken, Type keyCodeType)
        {
            this.isModeratorActor = isModeratorActor;
            this.localIsModerator = localIsModerator;
            this.uiLanguage = uiLanguage;
            this.isHotkeyTaken = isHotkeyTaken;
            this.keyCodeType = keyCodeType;
        }

        // Set the first time a call into SharePermissions throws. After that every call answers with its
        // default, as if SharePermissions were not there.
        internal bool Failed { get; private set; }
        internal string FailedMember { get; private set; }
        internal Exception Failure { get; private set; }

        internal static SharePermissionsApiBinding Bind(Type api, out string missing)
        {
            // `missing` is updated before each lookup, so an early return, or the catch, reports
            // the member being bound at that point. It becomes null only on full success.
            missing = BridgeRules.IsModeratorActorMember;
            try
            {
                MethodInfo isModeratorActor = api.GetMethod(BridgeRules.IsModeratorActorMember,
                    BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(int) }, null);
                // Only an exact public static bool(int) is accepted. Anything else would make
                // CreateDelegate throw.
                if (isModeratorActor == null || isModeratorActor.ReturnType != typeof(bool))
                {
                    return null;
                }

                // Bound once here, so each call is a direct delegate call and does not go through
                // reflective Invoke.
                Func<int, bool> isModeratorDelegate = (Func<int, bool>)Delegate.CreateDelegate(
                    typeof(Func<int, bool>), isModeratorActor);

                missing = BridgeRules.LocalIsModeratorMember;
                Func<bool> localIsModerator = Getter<bool>(api, BridgeRules.LocalIsModeratorMember);
                if (localIsModerator == null) { return null; }

                missing = BridgeRules.UiLanguageMember;
                Func<string> uiLanguage = Getter<string>(api, BridgeRules.UiLanguageMember);
                if (uiLanguage == null) { return null; }

                // The KeyCode overload: SharePermissions knows every shortcut it has taken, so the decision
                // whether a key collides belongs there.
                missing = BridgeRules.IsHotkeyTakenMember;
                MethodInfo isHotkeyTakenMethod = null;
                // The first overload that returns bool and takes a single enum parameter with the
                // KeyCode full name is used. Other overloads with the same name are skipped.
                foreach (MethodInfo candidate in api.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    if (candidate.Name != BridgeRules.IsHotkeyTakenMember || candidate.ReturnType != typeof(bool)) { continue; }
                    ParameterInfo[] parameters = candidate.GetParameters();
                    if (parameters.Length != 1 || !parameters[0].ParameterType.IsEnum) { continue; }
                    if (parameters[0].ParameterType.FullName != BridgeRules.KeyCodeTypeName) { continue; }
                    isHotkeyTakenMethod = candidate;
                    break;
                }
                if (isHotkeyTakenMethod == null) { return null; }

                missing = null;
                return new SharePermissionsApiBinding(isModeratorDelegate, localIsModerator, uiLanguage,
                    isHotkeyTakenMethod, isHotkeyTakenMethod.GetParameters()[0].ParameterType);
            }
            catch (Exception)
            {
                return null;
            }
        }

        // A property getter, or a static field such as SharePermissions' `public static string UiLanguage`.
        // Returns null when the member cannot be bridged, so the caller fails closed.
        private static Func<T> Getter<T>(Type api, string name)
        {
            PropertyInfo property = api.GetProperty(name, BindingFlags.Public | BindingFlags.Static);
            if (property != null)
            {
                MethodInfo getter = property.GetGetMethod();
                // The property must be readable, non-indexed and exactly of type T; a subtype or
                // convertible type is rejected.
                if (getter == null || property.PropertyType != typeof(T) || getter.GetParameters().Length != 0)
                {
                    return null;
                }
                return (Func<T>)Delegate.CreateDelegate(typeof(Func<T>), getter);
            }
            FieldInfo field = api.GetField(name, BindingFlags.Public | BindingFlags.Static);
            if (field == null || field.FieldType != typeof(T)) { return null; }
            // The field is read on every call, so later changes in SharePermissions are seen.
            return () => (T)field.GetValue(null);
        }

        private void Fail(string member, Exception ex)
        {
            // Only the first failure is recorded. Later ones cannot overwrite it.
            if (Failed) { return; }
            Failed = true;
            FailedMember = member;
            // Reflective Invoke wraps the thrown exception in TargetInvocationException, so it is
            // unwrapped to record the real cause. Delegate calls throw unwrapped.
            Failure = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
        }

        internal bool IsModeratorActor(int actor)
        {
            // After any failure, SharePermissions is not called again, and every answer is "not a
            // moderator".
            if (Failed) { return false; }
            try
            {
                return isModeratorActor(actor);
            }
            catch (Exception ex)
            {
                Fail(BridgeRules.IsModeratorActorMember, ex);
                return false;
            }
        }

        internal bool LocalIsModerator()
        {
            if (Failed) { return false; }
            try
            {
                return localIsModerator();
            }
            catch (Exception ex)
            {
                Fail(BridgeRules.LocalIsModeratorMember, ex);
                return false;
            }
        }

        internal string UiLanguage()
        {
            if (Failed) { return ""; }
            try
            {
                // Null is normalised to "", which FromBridgeCode treats as no answer.
                return uiLanguage() ?? "";
            }
            catch (Exception ex)
            {
                Fail(BridgeRules.UiLanguageMember, ex);
                return "";
            }
        }

        internal bool IsHotkeyTaken(int keyCode)
        {
            if (Failed) { return false; }
            try
            {
                // Invoke needs the exact enum type, so the int is converted first. Values the enum
                // does not define are passed through unchanged.
                object answer = isHotkeyTaken.Invoke(null, new[] { Enum.ToObject(keyCodeType, keyCode) });
                // A null or non-bool result counts as "not taken".
                return answer is bool claimed && claimed;
            }
            catch (Exception ex)
            {
                Fail(BridgeRules.IsHotkeyTakenMember, ex);
                return false;
            }
        }
    }
}
