using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using HotKeysDefinition;
using LocalizationGlobal.Localization;
using Xunit;

namespace Clayoo.Tests
{
    /// <summary>
    /// Position 3 sorts after the other definition's 1; K is the key and Control the modifier.
    /// </summary>
    [HotKeysDefinition.HotKeysDefinition("5F9C1EF6-1785-4A97-AA2E-0B6CA3277C79", DefaultModes.Sculpt, UiCategory.Edition, 3, typeof(HotKeyedCommand), "Hotkey", "HotkeyIcon", "HotkeyTitle", Keys.K, Keys.Control)]
    [HotKeysDefinition.HotKeysDefinition("0E827540-332A-452C-88AC-2DAA2B3D5D8E", DefaultModes.Subd, UiCategory.Selection, 1, typeof(HotKeyedCommand), "Hotkey", "HotkeyIcon", "HotkeyTitle")]
    public class HotKeyedCommand
    {
        public static int Runs;
        public static void Hotkey() => Runs++;
        public static Bitmap HotkeyIcon(Guid guid) => null;
        public static string HotkeyTitle(Guid guid) => "Title " + guid.ToString().Substring(0, 4);
        public static void NotAnIcon() { }
    }

    public class HotKeysTests
    {
        [Fact]
        public void DefinitionsAreReadFromTheCommandAttributes()
        {
            // Reflection does not promise attribute order, so the list is sorted by Position: [0]
            // is the Subd one at 1, [1] the Sculpt one at 3.
            var definitions = typeof(HotKeyedCommand).GetCustomAttributes(typeof(HotKeysDefinition.HotKeysDefinition), false)
                .Cast<HotKeysDefinition.HotKeysDefinition>().OrderBy(d => d.Position).ToList();
            Assert.Equal(2, definitions.Count);

            var knife = definitions[1];
            Assert.Equal(new Guid("5F9C1EF6-1785-4A97-AA2E-0B6CA3277C79"), knife.Id);
            Assert.Equal(DefaultModes.Sculpt, knife.Mode);
            Assert.Equal(UiCategory.Edition, knife.Category);
            // The attribute takes the key first and the modifier second; Hotkey stores them the other way.
            Assert.Equal(new Hotkey(Keys.Control, Keys.K), knife.DefaultShortcut);
            Assert.True(knife.DefaultShortcut.IsDefined());
            // The Subd definition gives no keys, so its shortcut is undefined.
            Assert.False(definitions[0].DefaultShortcut.IsDefined());

            // Runs is static and shared, so the check compares it with its value just before the
            // call.
            int before = HotKeyedCommand.Runs;
            knife.HotkeyExecute();
            Assert.Equal(before + 1, HotKeyedCommand.Runs);
            // Guid.ToString writes lowercase hex, and the title takes its first 4 characters.
            Assert.Equal("Title 5f9c", knife.TitleExecute(knife.Id));
        }

        [Fact]
        public void ABadDefinitionFailsWhenRead()
        {
            // The id is parsed when the attribute is built, so a bad one throws right there.
            Assert.Throws<FormatException>(() => new HotKeysDefinition.HotKeysDefinition("not a guid", DefaultModes.Off, UiCategory.Sculpt, 0,
                typeof(HotKeyedCommand), "Hotkey", "HotkeyIcon", "HotkeyTitle"));
            // NotAnIcon takes no Guid and returns no Bitmap, so it does not fit the icon
            // signature.
            Assert.Throws<ArgumentException>(() => new HotKeysDefinition.HotKeysDefinition(Guid.NewGuid().ToString(), DefaultModes.Off, UiCategory.Sculpt, 0,
                typeof(HotKeyedCommand), "Hotkey", "NotAnIcon", "HotkeyTitle"));
        }

        [Fact]
        public void CategoriesShowTheirLocalizedNameOrTheirOwn()
        {
            // The three cases are a fixed English name, a localized string, and the enum name as
            // it stands.
            Assert.Equal("General Commands", UiCategory.GeneralCommands.ToFriendlyString());
            Assert.Equal(Localize.sCreation, UiCategory.Creation.ToFriendlyString());
            Assert.Equal("ClayPrimitive", UiCategory.ClayPrimitive.ToFriendlyString());
        }
    }
}
