// Stand-in for the one-type PatchAll of the Harmony fork that the plugin loader ships, which no
// registry serves: it hands on to Lib.Harmony's class processor, which does the same work.
using System;

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type)
        {
            harmony.CreateClassProcessor(type).Patch();
        }
    }
}
