/*
 * A class attribute describing a command's hotkey: its id, mode, UI category, position and default
 * shortcut. It also turns three method names on the command type into callable delegates for
 * running the command and fetching its icon and title.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace HotKeysDefinition
{
    /// <summary>
    /// AllowMultiple lets one command class carry several definitions, each built from its own guid
    /// string.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class HotKeysDefinition : Attribute
    {
        public HotKeysDefinition(string guid, DefaultModes mode, UiCategory category, int position, Type commandType, string hotkeyMethod, string iconMethod, string titleMethod,  Keys key = Keys.None, Keys specialKey = Keys.None)
        {
            // new Guid throws on a null or malformed string. Because attributes are constructed
            // when read through reflection, the error appears at that point.
            Id = new Guid(guid);
            Mode = mode;
            // The constructor takes key before specialKey, but Hotkey takes specialKey first, so
            // the arguments are swapped here on purpose.
            DefaultShortcut = new Hotkey(specialKey, key);
            Category = category;
            Position = position;
            CommandType = commandType;

            // GetMethod finds only public methods by name. If the name is missing, it returns null
            // and CreateDelegate throws. If the name is overloaded, GetMethod throws
            // AmbiguousMatchException.
            var getHotkeyMethod = commandType.GetMethod(hotkeyMethod);
            // This CreateDelegate overload binds a static method, so its signature must match
            // HotkeysDelegate: no parameters and a void return.
            HotkeyExecute = (HotkeysDelegate)Delegate.CreateDelegate(typeof(HotkeysDelegate), getHotkeyMethod);

            var getIconMethod = commandType.GetMethod(iconMethod);
            IconExecute = (IconDelegate)Delegate.CreateDelegate(typeof(IconDelegate), getIconMethod);

            var getTitleMethod = commandType.GetMethod(titleMethod);
            TitleExecute = (TitleDelegate)Delegate.CreateDelegate(typeof (TitleDelegate), getTitleMethod);
        }

        public delegate void HotkeysDelegate();
        public delegate Bitmap IconDelegate(Guid guid);
        public delegate string TitleDelegate(Guid guid);

        public HotkeysDelegate HotkeyExecute { get; private set; }
        public IconDelegate IconExecute { get; private set; }
        public TitleDelegate TitleExecute { get; private set; }
        public Type CommandType { get; private set; }
        public DefaultModes Mode { get; private set; }
        public UiCategory Category { get; private set; }
        public int Position { get; private set; }
        public Hotkey DefaultShortcut { get; private set; }
        public Guid Id { get; private set; }
        public Bitmap Icon { get; private set; }
    }
}
