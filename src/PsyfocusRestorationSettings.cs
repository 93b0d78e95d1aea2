/*
 * Holds every tunable value as a static field that the patches and the settings window read
 * directly, and saves and loads them through ExposeData. Each default appears three times, in the
 * initializer, in the Scribe default and in ResetToDefaults, so changing one means changing all
 * three.
 */
using Verse;

namespace PsyfocusRestoration
{
    public class PsyfocusRestorationSettings : ModSettings
    {
        // --- Global toggle ---
        public static bool enabled = true;

        // --- Restore Psyfocus When Resting ---
        public static bool restoreEnabled = true;
        /// <summary>
        /// Divided by 100 and spread over 150-tick checks, so 10 gives 0.006 psyfocus per check.
        /// </summary>
        public static float restoreRatePerHour = 10f;       // % of psyfocus per in-game hour while sleeping
        public static bool idleRestoreEnabled = true;       // Also restore while "wandering / idle"

        // --- Meditation Restore ---
        public static bool meditationRestoreEnabled = true;
        public static float meditationRestoreRatePerHour = 15f; // % of psyfocus per in-game hour while meditating

        // --- Psychic Reservoir Trait (Cost Reduction) ---
        public static bool costReductionEnabled = true;
        /// <summary>
        /// Applied only to negative offsets from reservoir pawns; 50 halves each cost.
        /// </summary>
        public static float costReductionPercent = 50f;     // % reduction on psyfocus decrease from casting

        // --- VPE Psycaster Level Scaling ---
        public static bool levelScalingEnabled = true;      // Restore rate scales with VPE psycaster level

        // --- Psychic Conduit Trait (Trickle Aura) ---
        public static bool trickleEnabled = true;
        public static float trickleRatePerHour = 5f;        // % of psyfocus per hour per conduit in range
        /// <summary>
        /// Compared with straight-line tile distance from each conduit to the receiver.
        /// </summary>
        public static float trickleRadius = 10f;            // Radius in tiles the trickle covers

        public override void ExposeData()
        {
            base.ExposeData();
            // Passing ref to a static field lets this instance method read and write the shared
            // values. Each key string must stay stable, or a saved value falls back to its default
            // when loading.
            Scribe_Values.Look(ref enabled, "enabled", true);
            Scribe_Values.Look(ref restoreEnabled, "restoreEnabled", true);
            Scribe_Values.Look(ref restoreRatePerHour, "restoreRatePerHour", 10f);
            Scribe_Values.Look(ref idleRestoreEnabled, "idleRestoreEnabled", true);
            Scribe_Values.Look(ref costReductionEnabled, "costReductionEnabled", true);
            Scribe_Values.Look(ref costReductionPercent, "costReductionPercent", 50f);
            Scribe_Values.Look(ref meditationRestoreEnabled, "meditationRestoreEnabled", true);
            Scribe_Values.Look(ref meditationRestoreRatePerHour, "meditationRestoreRatePerHour", 15f);
            Scribe_Values.Look(ref levelScalingEnabled, "levelScalingEnabled", true);
            Scribe_Values.Look(ref trickleEnabled, "trickleEnabled", true);
            Scribe_Values.Look(ref trickleRatePerHour, "trickleRatePerHour", 5f);
            Scribe_Values.Look(ref trickleRadius, "trickleRadius", 10f);
        }

        /// <summary>
        /// Used by the settings window's reset button. It sets the same values as the initializers
        /// but does not save them itself.
        /// </summary>
        public static void ResetToDefaults()
        {
            enabled = true;
            restoreEnabled = true;
            restoreRatePerHour = 10f;
            idleRestoreEnabled = true;
            costReductionEnabled = true;
            costReductionPercent = 50f;
            meditationRestoreEnabled = true;
            meditationRestoreRatePerHour = 15f;
            levelScalingEnabled = true;
            trickleEnabled = true;
            trickleRatePerHour = 5f;
            trickleRadius = 10f;
        }
    }
}
