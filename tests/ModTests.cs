/*
 * Runs the mod as example/ joins it: one mod over the stand-in for the game, patched once, pawns
 * added and ticked through Game. Each test starts from the default settings and an empty map.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using HarmonyLib;
using PsyfocusRestoration;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit builds a new instance for every test, so the constructor runs before each one. The game,
/// the patches and the settings are statics shared by all tests, which is why parallel runs are
/// turned off for the assembly.
/// </summary>
public class ModTests
{
    /// <summary>
    /// Gains of one 150-tick check at the default settings. With 2500 ticks to an hour, as the rest
    /// test bears out, Rest is 0.006 × 2500 / 150 = 0.1 an hour, Meditation 0.15 and Trickle 0.05.
    /// </summary>
    private const float Rest = 0.006f, Meditation = 0.009f, Trickle = 0.003f;
    /// <summary>
    /// The mod folder is the parent of this source file's folder, found from the compile-time path,
    /// so the working directory does not matter. It must hold About/About.xml and Defs.
    /// </summary>
    private static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(SourceFile()), ".."));
    private static Game game;

    public ModTests()
    {
        // A fresh temporary folder per test means no settings file written by an earlier test is
        // read back.
        Environment.SetEnvironmentVariable("GAME_CONFIG_DIR", Directory.CreateTempSubdirectory("psyfocus").FullName);
        // The game is built, and the mod patched, only for the first test; later tests reuse it
        // unless Restart replaces it.
        game ??= new Game(Root);
        PsyfocusRestorationSettings.ResetToDefaults();
        game.Pawns.Clear();
        // GenTicks.TicksGame is not reset. The tests allow this because any 150 consecutive ticks
        // pass each pawn's check once, wherever the count starts. Ids restart at 1 because Pawns
        // is emptied.
        game.Map.mapPawns.FreeColonists.Clear();
    }

    private static string SourceFile([CallerFilePath] string path = "") => path;

    // A restart of the game: the old run's patches are gone and the mod is constructed again.
    private static void Restart()
    {
        // Removing the patches under the mod's Harmony id before building a new Game keeps the
        // load from stacking a second set, so the patch counts afterwards are those of one load.
        new Harmony("tests").UnpatchAll("Galvifen.psyfocusrestoration");
        game = new Game(Root);
    }

    // Adds the pawns, advances the ticks (150 checks each pawn once) and gives the first one's psyfocus.
    private static float After(int ticks, params string[] pawns)
    {
        foreach (string pawn in pawns)
            game.Execute("pawn " + pawn);
        game.Tick(ticks);
        // The first pawn's name is its first word, so the pawn whose psyfocus is wanted must be
        // listed first.
        return Psyfocus(pawns[0].Split(' ')[0]);
    }

    private static float Psyfocus(string name) => game.Pawns[name].psychicEntropy.CurrentPsyfocus;

    [Fact]
    public void LoadAppliesThePatchesAndReadsSavedSettings()
    {
        // The name follows the settings path in the stub: Mod_, the package id, an underscore and
        // the settings class name. Only one key is saved, so the rest load as defaults.
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("GAME_CONFIG_DIR"), "Mod_Galvifen.psyfocusrestoration_PsyfocusRestorationSettings.xml"),
            "<SettingsBlock><restoreRatePerHour>20</restoreRatePerHour></SettingsBlock>");
        Restart();

        Assert.Equal(20f, PsyfocusRestorationSettings.restoreRatePerHour);
        var patches = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo).ToList();
        // Counts are taken over all patched methods together: three postfixes and one prefix in
        // all.
        Assert.Equal(3, patches.Sum(p => p.Postfixes.Count));
        Assert.Equal(1, patches.Sum(p => p.Prefixes.Count));
    }

    [Fact]
    public void WindowEditsACheckboxAndASlider()
    {
        // The cost-reduction box starts checked, so one click clears it; slider 3 is the third
        // slider the window draws.
        game.Execute("check Enable psyfocus cost reduction");
        game.Execute("slider 3 30");

        Assert.False(PsyfocusRestorationSettings.costReductionEnabled);
        Assert.Equal(30f, PsyfocusRestorationSettings.costReductionPercent);
    }

    [Fact]
    public void ResetToDefaultsButtonRestoresEveryDefault()
    {
        game.Execute("check Enable Psyfocus Restoration");
        game.Execute("slider 5 25");
        // Slider 5 is the trickle radius; the button must undo both earlier edits, giving enabled
        // true and radius 10 again.
        game.Execute("button Reset to Defaults");

        Assert.True(PsyfocusRestorationSettings.enabled);
        Assert.Equal(10f, PsyfocusRestorationSettings.trickleRadius);
    }

    [Fact]
    public void SettingsAreWrittenAndReadBackWithDefaultsForMissingKeys()
    {
        game.Execute("check Also restore while wandering / waiting");
        game.Execute("slider 2 40");
        game.Execute("close");
        // Single works because each test has its own empty config folder.
        string file = Directory.GetFiles(Environment.GetEnvironmentVariable("GAME_CONFIG_DIR")).Single();
        // Dropping the trickleRadius line and holding 25 in memory shows that loading a missing
        // key gives its default, 10, rather than keeping the value already held.
        File.WriteAllLines(file, File.ReadAllLines(file).Where(l => !l.Contains("trickleRadius")));
        PsyfocusRestorationSettings.ResetToDefaults();
        PsyfocusRestorationSettings.trickleRadius = 25f;
        Restart();

        Assert.False(PsyfocusRestorationSettings.idleRestoreEnabled);
        Assert.Equal(40f, PsyfocusRestorationSettings.meditationRestoreRatePerHour);
        Assert.Equal(10f, PsyfocusRestorationSettings.trickleRadius);
    }

    [Fact]
    public void RestRestoresTheWindowsRateOverAnHour()
    {
        game.Execute("slider 1 20");

        // 2500 ticks is not a whole number of 150-tick checks; 16 or 17 fall inside, depending on
        // the start tick. At 0.012 a check that gives 0.192 or 0.204, hence a range around 0.2.
        Assert.InRange(After(2500, "Ada 0 0 amplifier=0 inbed asleep"), 0.19f, 0.21f);
    }

    [Theory]
    [InlineData("Meditate")]
    [InlineData("MeditatePray")]
    public void MeditationRestoresAtItsRate(string job) =>
        Assert.Equal(Meditation, After(150, $"Ada 0 0 amplifier=0 job={job}"), 5);

    [Theory]
    [InlineData("amplifier=3 inbed asleep", true, Rest * 1.15f)]
    [InlineData("amplifier=3 job=Meditate", true, Meditation * 1.15f)]
    [InlineData("amplifier=3.7 inbed asleep", true, Rest * 1.15f)]
    [InlineData("amplifier=0.5 inbed asleep", true, Rest)]
    [InlineData("amplifier=3 inbed asleep", false, Rest)]
    public void LevelScalingTruncatesSeverityAndIgnoresLevelsBelowOne(string pawn, bool scaling, float expected)
    {
        PsyfocusRestorationSettings.levelScalingEnabled = scaling;

        Assert.Equal(expected, After(150, "Ada 0 0 " + pawn), 5);
    }

    [Fact]
    public void ReservoirHalvesACastsCost()
    {
        game.Execute("pawn Ada 0 0 trait=PsychicReservoir");
        game.Execute("psyfocus Ada 0.5");
        game.Execute("cast Ada 0.2");

        // Half the 0.2 cost is taken at the default reduction: 0.5 − 0.1 = 0.4.
        Assert.Equal(0.4f, Psyfocus("Ada"), 5);
    }

    [Fact]
    public void ConduitInRangeTricklesToAPsycaster() =>
        Assert.Equal(Trickle, After(150, "Ada 0 0 amplifier=0", "Bo 6 8 trait=PsychicConduit"), 5);

    [Fact]
    public void BothTraitDefsAreBoundAtLoad()
    {
        // The ?. keeps an unbound field from throwing, so it fails as a null name instead.
        Assert.Equal("PsychicReservoir", PsychicReservoirDefOf.PsychicReservoir?.defName);
        Assert.Equal("PsychicConduit", PsychicReservoirDefOf.PsychicConduit?.defName);
    }

    // Ada sleeps in bed at a meditation job beside a conduit, so all three tick patches would add.
    [Theory]
    [InlineData("enabled", 0f)]
    [InlineData("restoreEnabled", Meditation + Trickle)]
    [InlineData("meditationRestoreEnabled", Rest + Trickle)]
    [InlineData("trickleEnabled", Rest + Meditation)]
    public void EachToggleStopsItsPatches(string toggle, float expected)
    {
        // The field is found by name through reflection, so each toggle string must match a public
        // static field of the settings.
        typeof(PsyfocusRestorationSettings).GetField(toggle).SetValue(null, false);

        // Bo stands one cell away, well inside the radius. Each toggle removes its own term from
        // 0.006 + 0.009 + 0.003, and the global one removes all three.
        Assert.Equal(expected, After(150, "Ada 0 0 amplifier=0 inbed asleep job=Meditate", "Bo 1 0 trait=PsychicConduit"), 5);
    }

    // Without an amplifier no tick patch adds; in bed but awake is no rest.
    [Theory]
    [InlineData("Ada 0 0 inbed asleep job=Meditate", "Bo 1 0 trait=PsychicConduit")]
    [InlineData("Ada 0 0 amplifier=0 inbed", "Bo 1 0")]
    public void NoAmplifierOrAwakeInBedGivesNothing(string pawn, string other) =>
        Assert.Equal(0f, After(150, pawn, other));

    [Theory]
    [InlineData("LayDown", true, Rest)]
    [InlineData("GotoWander", true, Rest)]
    [InlineData("Wait_Wander", true, Rest)]
    [InlineData("Wait", true, Rest)]
    [InlineData("Wait_MaintainPosture", true, Rest)]
    [InlineData("GotoWander", false, 0f)]
    [InlineData("LayDown", false, Rest)]
    public void IdleJobsCountOnlyWithTheIdleOption(string job, bool idle, float expected)
    {
        PsyfocusRestorationSettings.idleRestoreEnabled = idle;

        // With the idle option off, GotoWander gives nothing while LayDown still gives the rest
        // rate, so LayDown counts as rest on its own.
        Assert.Equal(expected, After(150, $"Ada 0 0 amplifier=0 job={job}"), 5);
    }

    [Theory]
    [InlineData("trait=PsychicReservoir", -0.2f, true, true, 0.4f)]
    [InlineData("trait=PsychicReservoir", -0.2f, false, true, 0.4f)]
    [InlineData("trait=PsychicReservoir", -0.2f, true, false, 0.3f)]
    [InlineData("trait=PsychicReservoir", 0.2f, true, true, 0.7f)]
    [InlineData("", -0.2f, true, true, 0.3f)]
    public void CostReductionActsOnlyOnReservoirCostsAndIgnoresTheGlobalToggle(string trait, float offset, bool enabled, bool reduction, float expected)
    {
        PsyfocusRestorationSettings.enabled = enabled;
        PsyfocusRestorationSettings.costReductionEnabled = reduction;
        game.Execute("pawn Ada 0 0 " + trait);
        game.Execute("psyfocus Ada 0.5");
        // The offset goes straight to OffsetPsyfocusDirectly. A reservoir's −0.2 becomes −0.1 even
        // with the mod disabled, a gain of 0.2 is not halved, and a pawn without the trait pays in
        // full.
        game.Pawns["Ada"].psychicEntropy.OffsetPsyfocusDirectly(offset);

        Assert.Equal(expected, Psyfocus("Ada"), 5);
    }

    [Theory]
    [InlineData("Ada 0 0 amplifier=0 trait=PsychicConduit", "Bo 50 0", 0f)]
    [InlineData("Ada 0 0 amplifier=0", "Bo 1 0 trait=PsychicConduit dead", 0f)]
    [InlineData("Ada 0 0 amplifier=0", "Bo 1 0 trait=PsychicConduit downed", 0f)]
    [InlineData("Ada 0 0 amplifier=0", "Bo 10 1 trait=PsychicConduit", 0f)]
    [InlineData("Ada 0 0 amplifier=0", "Bo 1 0", 0f)]
    [InlineData("Ada 0 0 amplifier=0", "Bo 1 0 trait=PsychicConduit;Cy 0 10 trait=PsychicConduit", 2 * Trickle)]
    public void TrickleCountsOnlyOtherStandingConduitsInRange(string receiver, string others, float expected) =>
        Assert.Equal(expected, After(150, others.Split(';').Prepend(receiver).ToArray()), 5);

    [Theory]
    [InlineData(1, 100f, 50f)]
    [InlineData(2, 0f, 1f)]
    [InlineData(3, 95f, 90f)]
    [InlineData(4, 0f, 0.5f)]
    [InlineData(5, 50f, 30f)]
    public void SlidersStayWithinTheirRanges(int slider, float input, float kept)
    {
        game.Execute($"slider {slider} {input}");

        float[] values = { PsyfocusRestorationSettings.restoreRatePerHour, PsyfocusRestorationSettings.meditationRestoreRatePerHour,
            PsyfocusRestorationSettings.costReductionPercent, PsyfocusRestorationSettings.trickleRatePerHour, PsyfocusRestorationSettings.trickleRadius };
        // The window draws the five sliders in this order. Each input outside its range comes back
        // at the nearest bound: 100 to 50, 0 to 1, 95 to 90, 0 to 0.5 and 50 to 30.
        Assert.Equal(kept, values[slider - 1]);
    }
}
