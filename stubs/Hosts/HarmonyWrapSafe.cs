// Stand-in for HarmonyX's HarmonyWrapSafe attribute, which BepInEx ships and Lib.Harmony lacks.
// Lib.Harmony ignores it.
using System;

namespace HarmonyLib
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public class HarmonyWrapSafe : Attribute
    {
    }
}
