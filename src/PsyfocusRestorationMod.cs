/*
 * Loads the saved settings and applies this assembly's Harmony patches when the game constructs
 * the mod, and draws the settings screen. The window writes straight into the static setting
 * fields through ref arguments and slider return values, so the patches see changes on their next
 * check.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Verse;

namespace PsyfocusRestoration
{
    public class PsyfocusRestorationMod : Mod
    {
        /// <summary>
        /// Holds the loaded settings instance, but the values themselves live in static fields,
        /// which is what the patches read.
        /// </summary>
        public static PsyfocusRestorationSettings Settings;

        public PsyfocusRestorationMod(ModContentPack content) : base(content)
        {
            // GetSettings reads the saved values into the static fields through ExposeData,
            // replacing the field initializers.
            Settings = GetSettings<PsyfocusRestorationSettings>();

            var harmony = new Harmony("Galvifen.psyfocusrestoration");
            // Patches every [HarmonyPatch] class in this assembly, so the cost reduction prefix
            // and the three tick postfixes become active at load.
            harmony.PatchAll(Assembly.GetExecutingAssembly());
        }

        public override string SettingsCategory()
        {
            return "Psyfocus Restoration";
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            var listing = new Listing_Standard();
            listing.Begin(inRect);

            // Global enable
            listing.CheckboxLabeled("Enable Psyfocus Restoration", ref PsyfocusRestorationSettings.enabled);
            listing.Gap(12f);

            // --- Restore Section ---
            listing.Label("<color=#00CCDD>━━━  Sleep / Idle Restore  ━━━</color>");
            listing.CheckboxLabeled("Enable psyfocus restore while resting",
                ref PsyfocusRestorationSettings.restoreEnabled);
            // The label shows the value from before this frame's slider input. Both rate sliders
            // keep edits within 1–50 percent per hour.
            listing.Label($"Restore rate: {PsyfocusRestorationSettings.restoreRatePerHour:F1}% psyfocus per in-game hour");
            PsyfocusRestorationSettings.restoreRatePerHour = listing.Slider(
                PsyfocusRestorationSettings.restoreRatePerHour, 1f, 50f);
            listing.CheckboxLabeled("Also restore while wandering / waiting",
                ref PsyfocusRestorationSettings.idleRestoreEnabled);
            listing.Gap(12f);

            // --- Meditation Restore Section ---
            listing.Label("<color=#00CCDD>━━━  Meditation Restore  ━━━</color>");
            listing.CheckboxLabeled("Enable psyfocus restore while meditating",
                ref PsyfocusRestorationSettings.meditationRestoreEnabled);
            listing.Label($"Meditation restore rate: {PsyfocusRestorationSettings.meditationRestoreRatePerHour:F1}% psyfocus per in-game hour");
            PsyfocusRestorationSettings.meditationRestoreRatePerHour = listing.Slider(
                PsyfocusRestorationSettings.meditationRestoreRatePerHour, 1f, 50f);
            listing.Gap(12f);

            // --- Psychic Reservoir Trait Section ---
            listing.Label("<color=#00CCDD>━━━  Psychic Reservoir Trait  ━━━</color>");
            // The cost reduction ignores the global toggle above and is governed only by this
            // checkbox.
            listing.CheckboxLabeled("Enable psyfocus cost reduction",
                ref PsyfocusRestorationSettings.costReductionEnabled);
            listing.Label($"Cost reduction: {PsyfocusRestorationSettings.costReductionPercent:F0}%");
            // Capped at 90 here, so through the slider a reservoir pawn still pays at least a
            // tenth of each cost.
            PsyfocusRestorationSettings.costReductionPercent = listing.Slider(
                PsyfocusRestorationSettings.costReductionPercent, 0f, 90f);
            listing.Gap(12f);

            // --- VPE Scaling Section ---
            listing.Label("<color=#00CCDD>━━━  VPE Level Scaling  ━━━</color>");
            // Applies the per-level multiplier to rest and meditation restores only; the conduit
            // trickle stays unscaled.
            listing.CheckboxLabeled("Scale recovery rate with VPE psycaster level",
                ref PsyfocusRestorationSettings.levelScalingEnabled);
            listing.Gap(12f);

            // --- Psychic Conduit Trait Section ---
            listing.Label("<color=#00CCDD>━━━  Psychic Conduit Trait  ━━━</color>");
            listing.CheckboxLabeled("Enable psyfocus trickle aura",
                ref PsyfocusRestorationSettings.trickleEnabled);
            listing.Label($"Trickle rate: {PsyfocusRestorationSettings.trickleRatePerHour:F1}% psyfocus per in-game hour (per conduit in range)");
            // The rate is per conduit, so what a receiver gets grows with how many conduits stand
            // within the radius.
            PsyfocusRestorationSettings.trickleRatePerHour = listing.Slider(
                PsyfocusRestorationSettings.trickleRatePerHour, 0.5f, 20f);

            listing.Label($"Trickle radius: {PsyfocusRestorationSettings.trickleRadius:F0} tiles");
            // Compared against straight-line tile distance between pawn positions.
            PsyfocusRestorationSettings.trickleRadius = listing.Slider(
                PsyfocusRestorationSettings.trickleRadius, 3f, 30f);
            listing.Gap(12f);

            // --- Reset ---
            if (listing.ButtonText("Reset to Defaults"))
            {
                // Resets the static fields in place, and the sliders show the defaults on the next
                // frame.
                PsyfocusRestorationSettings.ResetToDefaults();
            }

            listing.End();
        }
    }
}
