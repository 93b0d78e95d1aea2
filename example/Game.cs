/*
 * The start: does the game's part for the mod and no more. It loads the mod folder, constructs the
 * mod, draws and closes its settings window, and holds a map of colonists whose psychic entropy
 * trackers it ticks, each on a command line from the user.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using PsyfocusRestoration;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

/// <summary>
/// Keeps one map, the named colonists on it and the mod. Execute splits a line and Run dispatches
/// on its first word. Input that Run rejects travels as an ArgumentException, which Execute prints
/// instead of letting it propagate.
/// </summary>
public class Game
{
    public readonly Map Map = new();
    /// <summary>
    /// Each pawn is held twice: here under its command name for Find, and in
    /// Map.mapPawns.FreeColonists, which Tick walks. AddPawn fills both.
    /// </summary>
    public readonly Dictionary<string, Pawn> Pawns = new();
    public readonly PsyfocusRestorationMod Mod;

    public Game(string root)
    {
        // Defs are loaded before the mod is constructed, so the [DefOf] fields are already filled
        // when the mod's constructor runs.
        var content = new ModContentPack(root);
        PlayDataLoader.LoadAllPlayData(content);
        Mod = new PsyfocusRestorationMod(content);
        // Prints one line per patched method, naming its type and method, then the declaring types
        // of its prefixes followed by its postfixes; other patch kinds are not listed.
        foreach (MethodBase method in Harmony.GetAllPatchedMethods())
        {
            HarmonyLib.Patches info = Harmony.GetPatchInfo(method);
            var patches = info.Prefixes.Select(p => "prefix " + p.PatchMethod.DeclaringType.Name)
                .Concat(info.Postfixes.Select(p => "postfix " + p.PatchMethod.DeclaringType.Name));
            Console.WriteLine($"{method.DeclaringType.Name}.{method.Name}: {string.Join(", ", patches)}");
        }
    }

    /// <summary>Runs one command line; a wrong one prints a line saying why.</summary>
    public void Execute(string line)
    {
        // With RemoveEmptyEntries, runs of spaces collapse, and a blank or all-space line gives no
        // arguments and is ignored.
        string[] args = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (args.Length == 0)
            return;
        try
        {
            // rest rejoins every word after the command with single spaces, so a label such as
            // "Reset to Defaults" reaches check or button whole, but a doubled space inside a
            // label is lost.
            Run(args[0], args, string.Join(' ', args.Skip(1)));
        }
        catch (ArgumentException e)
        {
            Console.WriteLine(e.Message);
        }
    }

    private void Run(string command, string[] args, string rest)
    {
        switch (command)
        {
            case "settings":
                DrawSettings();
                break;
            case "check":
            case "button":
                // The label waits in Clicks until the window draws a control with exactly that
                // label. Remove in the callback both reports and clears a label that no control
                // took.
                Listing_Standard.Clicks.Add(rest);
                Input(() => Listing_Standard.Clicks.Remove(rest), $"No {command} labelled '{rest}'");
                break;
            case "slider":
                // The slider's place is truncated to an int, so "slider 2.9 40" sets slider 2; the
                // value is clamped only when the window draws that slider.
                int n = (int)Number(args, 1);
                Listing_Standard.SliderInput[n] = Number(args, 2);
                Input(() => Listing_Standard.SliderInput.Remove(n), $"No slider {n}");
                break;
            case "close":
                Mod.WriteSettings();
                Console.WriteLine("Settings written.");
                break;
            case "pawn":
                AddPawn(args);
                break;
            case "psyfocus":
                // Assigns the property directly, so it skips OffsetPsyfocusDirectly, its clamp to
                // 0..1 and anything patched onto that method.
                Find(args).psychicEntropy.CurrentPsyfocus = Number(args, 2);
                break;
            case "cast":
                Pawn caster = Find(args);
                // The cost is given as a positive number and applied as a negative offset, so
                // "cast Ada 0.2" at 0.50 prints 0.50 -> 0.30 unless a patch changes the offset.
                float cost = Number(args, 2);
                Console.Write($"{args[1]}: psyfocus {caster.psychicEntropy.CurrentPsyfocus:F2} -> ");
                caster.psychicEntropy.OffsetPsyfocusDirectly(-cost);
                Console.WriteLine($"{caster.psychicEntropy.CurrentPsyfocus:F2}");
                break;
            case "tick":
                Tick((int)Number(args, 1));
                foreach (var (name, pawn) in Pawns)
                    Console.WriteLine($"{name}: psyfocus {pawn.psychicEntropy.CurrentPsyfocus:F2}");
                break;
            default:
                throw new ArgumentException($"Unknown command: {command}");
        }
    }

    private void DrawSettings()
    {
        Console.WriteLine($"=== {Mod.SettingsCategory()} ===");
        Mod.DoSettingsWindowContents(new Rect(0f, 0f, 860f, 640f));
    }

    // Draws the window unseen so that the queued input is applied, then shows the result.
    private void Input(Func<bool> stillQueued, string error)
    {
        TextWriter console = Console.Out;
        Console.SetOut(TextWriter.Null);
        // finally puts the console back even if the mod's drawing throws, so output is never left
        // silenced.
        try { DrawSettings(); }
        finally { Console.SetOut(console); }
        // Both callers pass a Remove, so this check also drops input that no control consumed,
        // which keeps it from firing on a later draw. The error is thrown before the visible draw.
        if (stillQueued())
            throw new ArgumentException(error);
        // Nothing is queued any more, so this draw changes no setting and only prints the new
        // state.
        DrawSettings();
    }

    private void AddPawn(string[] args)
    {
        // A name and the x and z cells are required; the cell's y is always 0.
        if (args.Length < 4)
            throw new ArgumentException("Usage: pawn <name> <x> <z> [amplifier=<level>] [trait=<defName>] [job=<defName>] [inbed] [asleep] [dead] [downed]");
        // Ids count from 1 by how many names Pawns holds. Gen.IsHashIntervalTick adds the id to
        // the tick count, so different pawns are checked on different ticks.
        var pawn = new Pawn { thingIDNumber = Pawns.Count + 1, Map = Map, Position = new IntVec3((int)Number(args, 2), 0, (int)Number(args, 3)) };
        foreach (string option in args.Skip(4))
        {
            // Splits on the first '=' only: "amplifier=3.7" gives severity 3.7, a bare "inbed"
            // gives a null value, and "amplifier" alone fails in Number.
            string[] pair = option.Split('=', 2);
            string value = pair.Length > 1 ? pair[1] : null;
            switch (pair[0])
            {
                case "amplifier":
                    pawn.health.hediffSet.hediffs.Add(new Hediff { def = HediffDefOf.PsychicAmplifier, Severity = Number(pair, 1) });
                    break;
                case "trait":
                    // An unknown def name throws from inside the ?? expression, so nothing is
                    // added to the pawn's traits.
                    pawn.story.traits.allTraits.Add(DefDatabase<TraitDef>.GetNamedSilentFail(value ?? "") ?? throw new ArgumentException($"Unknown trait: {value}"));
                    break;
                case "job":
                    pawn.CurJob = new Job { def = DefDatabase<JobDef>.GetNamedSilentFail(value ?? "") ?? throw new ArgumentException($"Unknown job: {value}") };
                    break;
                case "inbed": pawn.inBed = true; break;
                case "asleep": pawn.asleep = true; break;
                case "dead": pawn.Dead = true; break;
                case "downed": pawn.Downed = true; break;
                default: throw new ArgumentException($"Unknown pawn option: {option}");
            }
        }
        // All options are parsed before the name is stored. A bad option or a taken name therefore
        // leaves Pawns and the colonist list untouched, and the next pawn gets the same id.
        if (!Pawns.TryAdd(args[1], pawn))
            throw new ArgumentException($"Pawn {args[1]} already exists");
        Map.mapPawns.FreeColonists.Add(pawn);
    }

    /// <summary>Advances the game by the given ticks, ticking every pawn's tracker each tick.</summary>
    public void Tick(int ticks)
    {
        for (int i = 0; i < ticks; i++)
        {
            // The count rises before the trackers run, so on a fresh game the first tracker call
            // already sees tick 1; zero or negative ticks do nothing.
            GenTicks.TicksGame++;
            // Each colonist, in list order, gets one call with a delta of 1 per tick.
            foreach (Pawn pawn in Map.mapPawns.FreeColonists)
                pawn.psychicEntropy.PsychicEntropyTrackerTickInterval(1);
        }
    }

    /// <summary>
    /// A missing name argument and an unknown name both throw; ElementAtOrDefault keeps the message
    /// from indexing past the end.
    /// </summary>
    private Pawn Find(string[] args) =>
        args.Length > 1 && Pawns.TryGetValue(args[1], out Pawn pawn) ? pawn : throw new ArgumentException($"Unknown pawn: {args.ElementAtOrDefault(1)}");

    /// <summary>
    /// Uses the invariant culture with NumberStyles.Float, so "0.5" and "1e-2" parse under any
    /// locale while "0,5" fails; a missing argument also gives "Bad number".
    /// </summary>
    private static float Number(string[] args, int index) =>
        args.Length > index && float.TryParse(args[index], NumberStyles.Float, CultureInfo.InvariantCulture, out float value)
            ? value : throw new ArgumentException($"Bad number: {args.ElementAtOrDefault(index)}");
}
