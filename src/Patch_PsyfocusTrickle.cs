/*
 * Every 150 ticks per pawn, gives an amplified psycaster below full psyfocus a small gain for each
 * living, standing colonist with the conduit trait within the set radius on its map. It is a
 * postfix on the same tick method as the rest and meditation patches, so its gain adds to theirs.
 * Level scaling is not applied here.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace PsyfocusRestoration
{
    [HarmonyPatch(typeof(Pawn_PsychicEntropyTracker), "PsychicEntropyTrackerTickInterval")]
    public static class Patch_PsyfocusTrickle
    {
        private const int CheckInterval = 150;

        [HarmonyPostfix]
        public static void Postfix(Pawn_PsychicEntropyTracker __instance, int delta)
        {
            if (!PsyfocusRestorationSettings.enabled || !PsyfocusRestorationSettings.trickleEnabled)
                return;

            Pawn receiver = __instance.Pawn;
            if (receiver == null || !Gen.IsHashIntervalTick(receiver, CheckInterval, delta))
                return;

            // Check if the receiver is a psycaster (has amplifier).
            if (!receiver.health.hediffSet.HasHediff(HediffDefOf.PsychicAmplifier))
                return;

            // No need to trickle if psyfocus is already full.
            if (__instance.CurrentPsyfocus >= 1f)
                return;

            Map map = receiver.Map;
            if (map == null)
                return;

            // Converts percent per hour into a fraction per 150-tick check, at 2500 ticks per
            // in-game hour: 5% gives 0.05 × 150 / 2500 = 0.003.
            float ratePerCheck = PsyfocusRestorationSettings.trickleRatePerHour / 100f * CheckInterval / 2500f;
            float maxRadius = PsyfocusRestorationSettings.trickleRadius;
            int conduitCount = 0;

            foreach (Pawn pawn in map.mapPawns.FreeColonists)
            {
                if (pawn == receiver || pawn.Dead || pawn.Downed)
                    continue;

                if (pawn.story?.traits?.HasTrait(PsychicReservoirDefOf.PsychicConduit) != true)
                    continue;

                float dist = IntVec3Utility.DistanceTo(pawn.Position, receiver.Position);
                if (dist <= maxRadius)
                    conduitCount++;
            }

            if (conduitCount > 0)
            {
                // Each conduit in range adds the full rate, so two conduits give 0.006.
                __instance.OffsetPsyfocusDirectly(ratePerCheck * conduitCount);
            }
        }
    }
}
