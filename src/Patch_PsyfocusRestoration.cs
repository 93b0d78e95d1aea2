/*
 * Every 150 ticks per pawn, adds psyfocus to an amplified psycaster below full who is asleep in
 * bed, laying down or, when enabled, wandering or waiting. The hourly rate becomes a per-check
 * amount, which is multiplied by a level factor that the meditation patch also calls.
 */
using HarmonyLib;
using RimWorld;
using Verse;
using Verse.AI;

namespace PsyfocusRestoration
{
    [HarmonyPatch(typeof(Pawn_PsychicEntropyTracker), "PsychicEntropyTrackerTickInterval")]
    public static class Patch_PsyfocusRestoration
    {
        private const int CheckInterval = 150;

        [HarmonyPostfix]
        public static void Postfix(Pawn_PsychicEntropyTracker __instance, int delta)
        {
            if (!PsyfocusRestorationSettings.enabled || !PsyfocusRestorationSettings.restoreEnabled)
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

            if (!IsRestingOrIdle(pawn))
                return;

            // 10% per hour gives 0.1 × 150 / 2500 = 0.006 per check, which adds up to 0.1 over the
            // 2500-tick hour.
            float restoreAmount = PsyfocusRestorationSettings.restoreRatePerHour / 100f * CheckInterval / 2500f;

            // VPE level scaling
            restoreAmount *= VpeLevelMultiplier(pawn);

            __instance.OffsetPsyfocusDirectly(restoreAmount);
        }

        private static bool IsRestingOrIdle(Pawn pawn)
        {
            // Tests run in order and the first match wins. A null job matches none of the job
            // tests, which leaves only the in-bed sleep test.
            JobDef curJob = pawn.CurJobDef;

            // Sleeping in bed
            if (RestUtility.InBed(pawn) && !RestUtility.Awake(pawn))
                return true;

            // Laying down
            if (curJob == JobDefOf.LayDown)
                return true;

            // Optional: wandering, waiting, idle
            if (PsyfocusRestorationSettings.idleRestoreEnabled)
            {
                if (curJob == JobDefOf.GotoWander)
                    return true;
                if (curJob == JobDefOf.Wait_Wander)
                    return true;
                if (curJob == JobDefOf.Wait)
                    return true;
                if (curJob == JobDefOf.Wait_MaintainPosture)
                    return true;
            }

            return false;
        }

        // VPE level scaling: each psycaster level adds 5% extra recovery rate.
        internal static float VpeLevelMultiplier(Pawn pawn)
        {
            if (!PsyfocusRestorationSettings.levelScalingEnabled)
                return 1f;

            Hediff vpeHediff = pawn.health.hediffSet.GetFirstHediffOfDef(HediffDefOf.PsychicAmplifier);
            // Severity is truncated to an int, so a severity of 3.7 counts as level 3.
            int level = vpeHediff != null ? (int)vpeHediff.Severity : 0;
            
            // A missing amplifier or a severity below 1 leaves the rate unchanged. Otherwise level
            // 3 gives 1 + 3 / 10 × 0.5 = 1.15.
            if (level <= 0)
                return 1f;

            // each level = +5%
            return 1f + (level / 10.0f * 0.5f);
        }
    }
}
