using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using HotKeysDefinition;
using Rhino;
using Rhino.Commands;

namespace HotKeys
{
    /// <summary>
    /// The plug-in's hotkeys: the commands' HotKeysDefinition attributes with the saved configuration.
    /// While capturing, a key typed in Rhino that matches a hotkey of the current mode, or of command
    /// mode, runs the command's hotkey method.
    /// </summary>
    public class HotKeysManager : IDisposable
    {
        private Dictionary<DefaultModes, Dictionary<Hotkey, HotKeysDefinition.HotKeysDefinition>> _hook =
            new Dictionary<DefaultModes, Dictionary<Hotkey, HotKeysDefinition.HotKeysDefinition>>();

        public HotKeysManager(IEnumerable<Command> commands, string settingsPath)
        {
            var definitions = commands.SelectMany(c => c.GetType()
                .GetCustomAttributes(typeof(HotKeysDefinition.HotKeysDefinition), false)
                .Cast<HotKeysDefinition.HotKeysDefinition>());
            Settings = new HotkeysSettings(definitions);
            Settings.UpdateHotkeys(settingsPath);
            WriteHook();
        }

        /// <summary>The configuration in force; it reaches the keys through <see cref="WriteHook"/>.</summary>
        public HotkeysSettings Settings { get; set; }

        /// <summary>The mode whose hotkeys the keys run.</summary>
        public DefaultModes CurrentType { get; set; } = DefaultModes.Default;

        public bool IsHooking { get; private set; }

        /// <summary>Set while a command runs with the hotkeys switched off until it ends.</summary>
        public bool TemporarilyDisableHotkeys { get; set; }

        /// <summary>Starts capturing the keys, for the hotkeys of <paramref name="mode"/>.</summary>
        public void EnableCapture(DefaultModes mode)
        {
            CurrentType = mode;
            if (IsHooking)
                return;
            RhinoApp.KeyboardEvent += OnKeyboardEvent;
            IsHooking = true;
        }

        public void DisableCapture()
        {
            if (!IsHooking)
                return;
            RhinoApp.KeyboardEvent -= OnKeyboardEvent;
            IsHooking = false;
        }

        /// <summary>Reinstalls the capture with the current settings, when capturing.</summary>
        public void ResetHook()
        {
            WriteHook();
            if (!IsHooking)
                return;
            DisableCapture();
            EnableCapture(CurrentType);
        }

        /// <summary>Hands the hotkeys of <see cref="Settings"/> to the capture.</summary>
        public void WriteHook()
        {
            _hook = Settings.ModesHotkeys.ToDictionary(m => m.Key,
                m => m.Value.ToDictionary(h => h.Key, h => Settings.CommandToAttributes[h.Value]));
        }

        public void Dispose()
        {
            DisableCapture();
        }

        private void OnKeyboardEvent(int key)
        {
            if (TemporarilyDisableHotkeys)
                return;

            var hotkey = new Hotkey(Control.ModifierKeys, (Keys)key);
            if (Find(CurrentType, hotkey, out var definition) || Find(DefaultModes.CommandMode, hotkey, out definition))
                definition.HotkeyExecute();
        }

        private bool Find(DefaultModes mode, Hotkey hotkey, out HotKeysDefinition.HotKeysDefinition definition)
        {
            definition = null;
            return _hook.TryGetValue(mode, out var hotkeys) && hotkeys.TryGetValue(hotkey, out definition);
        }
    }
}
