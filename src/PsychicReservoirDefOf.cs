/*
 * RimWorld fills these trait fields from defs named like each field.
 */
using RimWorld;
using Verse;

namespace PsyfocusRestoration
{
    [DefOf]
    public static class PsychicReservoirDefOf
    {
        public static TraitDef PsychicReservoir;
        public static TraitDef PsychicConduit;
    }
}
