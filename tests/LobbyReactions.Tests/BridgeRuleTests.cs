/*
 * Grades SharePermissions builds and binds their API by reflection. Built emits throwaway
 * assemblies that carry or lack the API type, with a constant ApiVersion, and the stale wheel
 * type. The theory feeds each one through BridgeRules.Probe, Resolve and ShouldStandDown. The
 * three static classes are handed to SharePermissionsApiBinding.Bind: one is complete, one gives
 * IsHotkeyTaken the wrong parameter type, and one throws from its hotkey check. The last shows
 * that a binding switches to default answers for good after its first failure.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using LobbyReactions.Core;
using UnityEngine;
using Xunit;

namespace LobbyReactions.Tests
{
    public class BridgeRuleTests
    {
        // A SharePermissions as some other build ships it: the API type with this ApiVersion (none
        // without), and its own wheel when asked.
        private static Assembly Built(int? apiVersion, bool wheel)
        {
            // Run access keeps the emitted assembly in memory only, and each call makes a new one,
            // so cases share no types.
            var module = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("SharePermissionsBuild"), AssemblyBuilderAccess.Run)
                .DefineDynamicModule("SharePermissionsBuild");
            if (apiVersion != null)
            {
                TypeBuilder api = module.DefineType(BridgeRules.ApiTypeName, TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
                // Literal together with SetConstant makes ApiVersion a compile-time constant, as a
                // const field in a shipped build would be.
                api.DefineField("ApiVersion", typeof(int), FieldAttributes.Public | FieldAttributes.Static | FieldAttributes.Literal)
                    .SetConstant(apiVersion.Value);
                api.CreateType();
            }
            if (wheel)
            {
                module.DefineType(BridgeRules.StaleWheelTypeName, TypeAttributes.Public).CreateType();
            }
            return module.Assembly;
        }

        [Theory]
        [InlineData("absent", BridgeVerdict.Absent, false)]
        [InlineData("no api", BridgeVerdict.NoApi, false)]
        [InlineData("api 2", BridgeVerdict.OtherVersion, false)]
        [InlineData("stubs", BridgeVerdict.Usable, false)]
        [InlineData("own wheel", BridgeVerdict.Usable, true)]
        public void SharePermissionsIsGradedFromItsAssemblyAndItsOwnWheelStandsTheModDown(string found, object verdict, bool standDown)
        {
            // A null assembly gives Absent and one without the API type gives NoApi. ApiVersion 2
            // gives OtherVersion. The stub assembly the tests compile against gives Usable.
            // Version 1 with the wheel type is still Usable, but it is the only case that stands
            // the mod down.
            Assembly assembly = found switch
            {
                "absent" => null,
                "no api" => Built(null, false),
                "api 2" => Built(2, false),
                "stubs" => typeof(SharePermissions.SharePermissionsApi).Assembly,
                _ => Built(1, true),
            };
            BridgeProbe probe = BridgeRules.Probe(assembly);
            Assert.Equal((BridgeVerdict)verdict, BridgeRules.Resolve(probe.Present, probe.ApiVersion));
            Assert.Equal(standDown, BridgeRules.ShouldStandDown(probe.StaleWheel));
        }

        public static class CompleteApi
        {
            public static string UiLanguage = "ru";
            public static bool LocalIsModerator => true;
            public static bool IsModeratorActor(int actor) => actor == 2;
            public static bool IsHotkeyTaken(KeyCode key) => key == KeyCode.G;
        }

        public static class ApiWithoutHotkeys
        {
            public static string UiLanguage = "ru";
            public static bool LocalIsModerator => true;
            public static bool IsModeratorActor(int actor) => actor == 2;
            /// <summary>
            /// Taking ConsoleKey instead of KeyCode is enough for Bind to count IsHotkeyTaken as
            /// missing.
            /// </summary>
            public static bool IsHotkeyTaken(ConsoleKey key) => true;
        }

        public static class ThrowingApi
        {
            public static string UiLanguage = "ru";
            public static bool LocalIsModerator => true;
            public static bool IsModeratorActor(int actor) => true;
            public static bool IsHotkeyTaken(KeyCode key) => throw new InvalidOperationException("gone");
        }

        [Fact]
        public void ACompleteApiBindsAndAnswersFromItsMembers()
        {
            SharePermissionsApiBinding api = SharePermissionsApiBinding.Bind(typeof(CompleteApi), out string missing);
            Assert.Null(missing);
            // Bind wraps the field UiLanguage and the property LocalIsModerator as calls, and its
            // IsHotkeyTaken takes the key as an int.
            Assert.True(api.IsModeratorActor(2) && api.LocalIsModerator() && api.IsHotkeyTaken((int)KeyCode.G));
            Assert.False(api.IsModeratorActor(3) || api.IsHotkeyTaken((int)KeyCode.H));
            Assert.Equal("ru", api.UiLanguage());
        }

        [Fact]
        public void AnApiMissingAMemberDoesNotBindAndNamesIt()
        {
            Assert.Null(SharePermissionsApiBinding.Bind(typeof(ApiWithoutHotkeys), out string missing));
            Assert.Equal("IsHotkeyTaken", missing);
        }

        [Fact]
        public void AFirstCallThatThrowsFailsTheBindingAndEveryAnswerIsTheDefaultAfter()
        {
            SharePermissionsApiBinding api = SharePermissionsApiBinding.Bind(typeof(ThrowingApi), out _);
            // This first call still answers from the type; the throw comes on the next call.
            Assert.True(api.IsModeratorActor(2));
            Assert.False(api.IsHotkeyTaken((int)KeyCode.G));
            Assert.True(api.Failed);
            Assert.Equal("IsHotkeyTaken", api.FailedMember);
            Assert.IsType<InvalidOperationException>(api.Failure);
            // IsModeratorActor(2) answered true before the failure and false after it, so the
            // defaults replace every member, not only the one that threw.
            Assert.False(api.IsModeratorActor(2) || api.LocalIsModerator());
            Assert.Equal("", api.UiLanguage());
        }
    }
}
