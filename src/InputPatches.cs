using HarmonyLib;
using Game.Network;
using UnityEngine;

namespace CrowdControl
{
    /// <summary>
    /// Patches over the game's input system. They change the input only while the respective flag
    /// is set.
    /// </summary>
    [HarmonyPatch]
    internal static class InputPatches
    {
        /// <summary>
        /// These flags are read on every input call, and the patches do nothing while they are
        /// false.
        /// </summary>
        public static volatile bool SwapLegs;
        public static volatile bool ReverseControls;

        // Swaps mouse buttons 0 and 1.
        [HarmonyPatch(typeof(NInputSystem), "GetMouseButton")]
        [HarmonyPrefix]
        static void SwapLegPointer(ref int pointer)
        {
            // This prefix changes the argument before the original runs: 0 becomes 1 and 1 becomes
            // 0. Other buttons pass through unchanged.
            if (SwapLegs && pointer is 0 or 1) pointer = 1 - pointer;
        }

        // Reversing the left stick's direction reverses the steering.
        [HarmonyPatch(typeof(NInputSystem), "GetLeftStickDirection")]
        [HarmonyPostfix]
        static void ReverseStick(ref Vector3 __result)
        {
            // Example: (0.3, 0, 1) becomes (-0.3, 0, -1).
            if (ReverseControls) __result = -__result;
        }
    }
}
