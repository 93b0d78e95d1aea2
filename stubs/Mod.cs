/*
 * Stand-in for the game, not the game: the mod folder, the mod base class and the saving of mod
 * settings, one XML file per settings class in the folder that GAME_CONFIG_DIR names ("Config" if
 * unset).
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using UnityEngine;

namespace Verse
{
    public class ModContentPack
    {
        public string RootDir { get; }
        public string PackageId { get; }

        public ModContentPack(string rootDir)
        {
            RootDir = rootDir;
            PackageId = XDocument.Load(Path.Combine(rootDir, "About", "About.xml")).Root.Element("packageId").Value;
        }
    }

    public abstract class Mod
    {
        private readonly ModContentPack content;
        private ModSettings settings;

        protected Mod(ModContentPack content) => this.content = content;

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (settings == null)
            {
                settings = new T();
                string file = SettingsFile(typeof(T));
                if (File.Exists(file))
                    Scribe_Values.Expose(settings, XDocument.Load(file).Root, saving: false);
            }
            return (T)settings;
        }

        public void WriteSettings()
        {
            if (settings == null)
                return;
            var root = new XElement("SettingsBlock");
            Scribe_Values.Expose(settings, root, saving: true);
            string file = SettingsFile(settings.GetType());
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            root.Save(file);
        }

        private string SettingsFile(Type type) => Path.Combine(
            Environment.GetEnvironmentVariable("GAME_CONFIG_DIR") ?? "Config", $"Mod_{content.PackageId}_{type.Name}.xml");

        public virtual string SettingsCategory() => "";

        public virtual void DoSettingsWindowContents(Rect inRect) { }
    }

    public abstract class ModSettings
    {
        public virtual void ExposeData() { }
    }

    public static class Scribe_Values
    {
        private static XElement node;
        private static bool saving;

        internal static void Expose(ModSettings settings, XElement root, bool saving)
        {
            node = root;
            Scribe_Values.saving = saving;
            try { settings.ExposeData(); }
            finally { node = null; }
        }

        /// <summary>Writes the value under the key while saving; while loading, reads it back, or the default if the key is missing.</summary>
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            if (node == null)
                return;
            // Every value is written here. The game's Scribe_Values.Look leaves out a value equal
            // to its default unless forceSave is set, so files from this stub can hold keys the
            // game's would omit.
            if (saving)
                node.Add(new XElement(label, Convert.ToString(value, CultureInfo.InvariantCulture)));
            else
            {
                XElement saved = node.Element(label);
                value = saved == null ? defaultValue
                    : (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(saved.Value);
            }
        }
    }
}
