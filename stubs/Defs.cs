/*
 * Stand-in for the game, not the game: defs, the def database and the load step that fills the
 * [DefOf] classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using RimWorld;
using Verse;

namespace Verse
{
    public class Def
    {
        public string defName, label, description;
    }

    public class HediffDef : Def { }

    public class JobDef : Def { }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly Dictionary<string, T> defs = new();

        public static void Add(T def) => defs[def.defName] = def;

        public static T GetNamedSilentFail(string defName) => defs.GetValueOrDefault(defName);
    }

    public static class PlayDataLoader
    {
        /// <summary>
        /// Loads the game's own defs and the mod's Defs/**/*.xml, then fills each static field of every
        /// [DefOf] class with the def of the field's name, saying which field found none.
        /// </summary>
        public static void LoadAllPlayData(ModContentPack mod)
        {
            LoadDefs(XDocument.Load(typeof(Def).Assembly.GetManifestResourceStream("GameDefs.xml")));
            foreach (string file in Directory.GetFiles(Path.Combine(mod.RootDir, "Defs"), "*.xml", SearchOption.AllDirectories))
                LoadDefs(XDocument.Load(file));

            string game = typeof(Def).Assembly.GetName().Name;
            IEnumerable<Type> defOfs = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetName().Name == game || a.GetReferencedAssemblies().Any(r => r.Name == game))
                .SelectMany(a => a.GetTypes()).Where(t => t.IsDefined(typeof(DefOfAttribute)));
            foreach (Type type in defOfs)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    object def = Database(field.FieldType).GetMethod("GetNamedSilentFail").Invoke(null, new object[] { field.Name });
                    if (def == null)
                        Console.WriteLine($"Failed to find {field.FieldType.Name} named {field.Name} for {type.Name}.{field.Name}");
                    field.SetValue(null, def);
                }
        }

        private static Type Database(Type defType) => typeof(DefDatabase<>).MakeGenericType(defType);

        // Each element names a def class; its child elements fill the fields of the same name that
        // the stand-in has, and the rest are passed over.
        private static void LoadDefs(XDocument doc)
        {
            foreach (XElement node in doc.Root.Elements())
            {
                Type type = typeof(Def).Assembly.GetTypes().First(t => t.Name == node.Name.LocalName && t.IsSubclassOf(typeof(Def)));
                object def = Activator.CreateInstance(type);
                foreach (XElement child in node.Elements())
                    type.GetField(child.Name.LocalName)?.SetValue(def, child.Value);
                Database(type).GetMethod("Add").Invoke(null, new[] { def });
            }
        }
    }
}

namespace RimWorld
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DefOfAttribute : Attribute { }

    public class TraitDef : Def { }

    [DefOf]
    public static class HediffDefOf
    {
        public static HediffDef PsychicAmplifier;
    }

    [DefOf]
    public static class JobDefOf
    {
        public static JobDef LayDown, GotoWander, Wait_Wander, Wait, Wait_MaintainPosture, Meditate;
    }
}
