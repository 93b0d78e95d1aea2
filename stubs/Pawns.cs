/*
 * Stand-in for the game, not the game: pawns, their trackers, the map and the tick count, with
 * only what the mod and example/ read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using Verse;
using Verse.AI;

namespace Verse
{
    public struct IntVec3
    {
        public int x, y, z;

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public static class IntVec3Utility
    {
        public static float DistanceTo(this IntVec3 a, IntVec3 b)
        {
            int dx = a.x - b.x, dz = a.z - b.z;
            return (float)Math.Sqrt(dx * dx + dz * dz);
        }
    }

    public class Thing
    {
        public int thingIDNumber;
        public IntVec3 Position;
        public Map Map;
    }

    public class Pawn : Thing
    {
        /// <summary>
        /// Dead and Downed are plain fields here, set by hand. In the game they are read-only
        /// properties taken from the pawn's health tracker.
        /// </summary>
        public bool Dead, Downed, inBed, asleep;
        public Job CurJob;
        public Pawn_HealthTracker health = new();
        public Pawn_StoryTracker story = new();
        public Pawn_PsychicEntropyTracker psychicEntropy;

        public Pawn() => psychicEntropy = new Pawn_PsychicEntropyTracker(this);

        public JobDef CurJobDef => CurJob?.def;
    }

    public class Hediff
    {
        public HediffDef def;
        public float Severity;
    }

    public class Pawn_HealthTracker
    {
        public HediffSet hediffSet = new();
    }

    public class HediffSet
    {
        public List<Hediff> hediffs = new();

        public bool HasHediff(HediffDef def) => GetFirstHediffOfDef(def) != null;

        public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.FirstOrDefault(h => h.def == def);
    }

    public class Map
    {
        public MapPawns mapPawns = new();
    }

    public class MapPawns
    {
        public List<Pawn> FreeColonists = new();
    }

    public static class GenTicks
    {
        /// <summary>
        /// A settable field that example/ advances itself. In the game, GenTicks.TicksGame is a
        /// read-only property read from the tick manager.
        /// </summary>
        public static int TicksGame;
    }

    public static class Gen
    {
        /// <summary>True on the ticks of this interval that the thing's id falls on.</summary>
        public static bool IsHashIntervalTick(Thing thing, int interval, int delta) =>
            (GenTicks.TicksGame + thing.thingIDNumber) % interval < delta;
    }
}

namespace Verse.AI
{
    public class Job
    {
        public JobDef def;
    }
}

namespace RimWorld
{
    public class Pawn_StoryTracker
    {
        public TraitSet traits = new();
    }

    public class TraitSet
    {
        public List<TraitDef> allTraits = new();

        public bool HasTrait(TraitDef def) => def != null && allTraits.Contains(def);
    }

    public class Pawn_PsychicEntropyTracker
    {
        public Pawn Pawn { get; }
        public float CurrentPsyfocus { get; set; }

        public Pawn_PsychicEntropyTracker(Pawn pawn) => Pawn = pawn;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OffsetPsyfocusDirectly(float offset) =>
            CurrentPsyfocus = Math.Clamp(CurrentPsyfocus + offset, 0f, 1f);

        /// <summary>Called by the game for each pawn as it ticks; the game's own work here is left out.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PsychicEntropyTrackerTickInterval(int delta) { }
    }

    public static class RestUtility
    {
        public static bool InBed(Pawn pawn) => pawn.inBed;

        public static bool Awake(Pawn pawn) => !pawn.asleep;
    }
}
