/*
 * Every 150 ticks per pawn, adds psyfocus to an amplified psycaster below full whose current job
 * is Meditate or a def named MeditatePray. It uses the meditation rate and the shared level
 * multiplier.
 */
using HarmonyLib;
using RimWorld;
using Verse;
using Verse.AI;

namespace PsyfocusRestoration
{
    [HarmonyPatch(typeof(Pawn_PsychicEntropyTracker), "PsychicEntropyTrackerTickInterval")]
    public static class Patch_MeditationPsyfocusBoost
    {
        private const int CheckInterval = 150;

        [HarmonyPostfix]
        public static void Postfix(Pawn_PsychicEntropyTracker __instance, int delta)
        {
            if (!PsyfocusRestorationSettings.enabled || !PsyfocusRestorationSettings.meditationRestoreEnabled)
                return;

            Pawn pawn = __instance.Pawn;
            if (pawn == null || !Gen.IsHashIntervalTick(pawn, CheckInterval, delta))
                return;

            // Check if the pawn has the psychic amplifier hediff (psyfocus is tied to it)
            if (!pawn.health.hediffSet.HasHediff(HediffDefOf.PsychicAmplifier))
                return;

            // No need to restore if already full
            if (__instance.CurrentPsyfocus >= 1f)
                return;

            // Check if pawn is meditating
            if (pawn.CurJobDef != JobDefOf.Meditate)
            {
                // Also accept the "MeditatePray" job
                if (pawn.CurJobDef?.defName != "MeditatePray")
                    return;
            }

            // 15% per hour gives 0.15 × 150 / 2500 = 0.009 per check before level scaling.
            float restoreAmount = PsyfocusRestorationSettings.meditationRestoreRatePerHour / 100f * CheckInterval / 2500f;

            // VPE level scaling
            restoreAmount *= Patch_PsyfocusRestoration.VpeLevelMultiplier(pawn);

            // The amount is positive, so the cost reduction prefix on this method leaves it
            // untouched.
            __instance.OffsetPsyfocusDirectly(restoreAmount);
        }
    }
}
