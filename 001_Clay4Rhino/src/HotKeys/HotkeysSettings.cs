using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using HotKeysDefinition;

namespace HotKeys
{
    /// <summary>
    /// One hotkey configuration: the commands' definitions by category, the hotkey of each command
    /// and, per mode, the reverse index from hotkey to command. It starts from the commands' default
    /// shortcuts; files hold only the command ids with their hotkeys.
    /// </summary>
    public class HotkeysSettings
    {
        public HotkeysSettings(IEnumerable<HotKeysDefinition.HotKeysDefinition> definitions)
        {
            var list = definitions.ToList();
            CommandToAttributes = new Dictionary<Guid, HotKeysDefinition.HotKeysDefinition>();
            foreach (var definition in list)
                CommandToAttributes[definition.Id] = definition;

            // Every category is listed, in enum order, so group i of a panel is category value i;
            // commands are numbered by position within their category.
            UiCommands = new Dictionary<UiCategory, Dictionary<int, HotKeysDefinition.HotKeysDefinition>>();
            foreach (UiCategory category in Enum.GetValues(typeof(UiCategory)))
            {
                UiCommands[category] = CommandToAttributes.Values.Where(d => d.Category == category)
                    .OrderBy(d => d.Position).Select((d, i) => new { d, i }).ToDictionary(x => x.i, x => x.d);
            }

            CommandToHotKeyDictionary = new Dictionary<Guid, Hotkey>();
            ModesHotkeys = new Dictionary<DefaultModes, Dictionary<Hotkey, Guid>>();
            foreach (var definition in CommandToAttributes.Values)
                SetHotkey(definition.Id, definition.DefaultShortcut);
        }

        /// <summary>A copy whose hotkeys can change without touching <paramref name="other"/>.</summary>
        public HotkeysSettings(HotkeysSettings other)
        {
            CommandToAttributes = new Dictionary<Guid, HotKeysDefinition.HotKeysDefinition>(other.CommandToAttributes);
            UiCommands = other.UiCommands.ToDictionary(p => p.Key, p => new Dictionary<int, HotKeysDefinition.HotKeysDefinition>(p.Value));
            CommandToHotKeyDictionary = new Dictionary<Guid, Hotkey>(other.CommandToHotKeyDictionary);
            ModesHotkeys = other.ModesHotkeys.ToDictionary(p => p.Key, p => new Dictionary<Hotkey, Guid>(p.Value));
        }

        public Dictionary<UiCategory, Dictionary<int, HotKeysDefinition.HotKeysDefinition>> UiCommands { get; }

        public Dictionary<Guid, HotKeysDefinition.HotKeysDefinition> CommandToAttributes { get; }

        public Dictionary<Guid, Hotkey> CommandToHotKeyDictionary { get; }

        public Dictionary<DefaultModes, Dictionary<Hotkey, Guid>> ModesHotkeys { get; }

        /// <summary>True when another command already owns the hotkey in <paramref name="mode"/>.</summary>
        public bool IsAlreadyDefined(DefaultModes mode, Tuple<HotKeysDefinition.HotKeysDefinition, Hotkey> hotkey)
        {
            return ModesHotkeys.TryGetValue(mode, out var hotkeys)
                   && hotkeys.TryGetValue(hotkey.Item2, out var owner) && owner != hotkey.Item1.Id;
        }

        /// <summary>
        /// Applies the hotkeys of a saved configuration to the known commands. False when the file
        /// is missing or unreadable, or changes nothing.
        /// </summary>
        public bool UpdateHotkeys(string path)
        {
            if (!File.Exists(path))
                return false;

            List<Entry> entries;
            try
            {
                using (var stream = File.OpenRead(path))
                    entries = (List<Entry>)Serializer.ReadObject(stream);
            }
            catch (Exception e) when (e is SerializationException || e is XmlException || e is IOException)
            {
                return false;
            }

            bool changedAnything = false;
            foreach (var entry in entries ?? new List<Entry>())
            {
                if (!CommandToAttributes.ContainsKey(entry.Id))
                    continue;
                CommandToHotKeyDictionary.TryGetValue(entry.Id, out var current);
                if (Equals(current, entry.Hotkey) || (current == null && entry.Hotkey?.IsDefined() != true))
                    continue;
                SetHotkey(entry.Id, entry.Hotkey);
                changedAnything = true;
            }

            return changedAnything;
        }

        /// <summary>Writes every command's hotkey, a cleared one as no key.</summary>
        public void Save(string path)
        {
            var entries = CommandToAttributes.Keys.Select(id => new Entry
            {
                Id = id,
                Hotkey = CommandToHotKeyDictionary.TryGetValue(id, out var hotkey) ? hotkey : new Hotkey(System.Windows.Forms.Keys.None, System.Windows.Forms.Keys.None)
            }).ToList();

            using (var writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true }))
                Serializer.WriteObject(writer, entries);
        }

        /// <summary>Gives the command the hotkey, taking it from any command of the same mode.</summary>
        private void SetHotkey(Guid id, Hotkey hotkey)
        {
            var mode = CommandToAttributes[id].Mode;
            if (!ModesHotkeys.TryGetValue(mode, out var hotkeys))
                ModesHotkeys[mode] = hotkeys = new Dictionary<Hotkey, Guid>();

            if (CommandToHotKeyDictionary.TryGetValue(id, out var old))
            {
                if (hotkeys.TryGetValue(old, out var owner) && owner == id)
                    hotkeys.Remove(old);
                CommandToHotKeyDictionary.Remove(id);
            }

            if (hotkey == null || !hotkey.IsDefined())
                return;

            if (hotkeys.TryGetValue(hotkey, out var previous))
                CommandToHotKeyDictionary.Remove(previous);
            hotkeys[hotkey] = id;
            CommandToHotKeyDictionary[id] = hotkey;
        }

        private static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(List<Entry>));

        [DataContract(Name = "CommandHotkey", Namespace = "")]
        private class Entry
        {
            [DataMember(Name = "id")] public Guid Id;
            [DataMember(Name = "hotkey")] public Hotkey Hotkey;
        }
    }
}
