/*
 * Scales down every negative psyfocus change for pawns with the reservoir trait before the tracker
 * applies it. Positive changes, including this add-on's restores, pass through unchanged.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace PsyfocusRestoration
{
    [HarmonyPatch(typeof(Pawn_PsychicEntropyTracker), "OffsetPsyfocusDirectly")]
    public static class Patch_PsyfocusCostReduction
    {
        [HarmonyPrefix]
        public static void Prefix(Pawn_PsychicEntropyTracker __instance, ref float offset)
        {
            if (offset >= 0f || !PsyfocusRestorationSettings.costReductionEnabled)
                return;

            Pawn pawn = __instance.Pawn;
            if (pawn == null || pawn.story?.traits?.HasTrait(PsychicReservoirDefOf.PsychicReservoir) != true)
                return;

            // At 50%, an offset of -0.2 becomes -0.2 × 0.5 = -0.1.
            offset = offset * (1f - PsyfocusRestorationSettings.costReductionPercent / 100f);
        }
    }
}
