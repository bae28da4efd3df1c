/*
 * Builds the hotkey editor for the selected settings tab and keeps that tab's two hotkey maps in
 * step as the user edits. Every read or write goes through CurrentHotkeySettings, so changing
 * TabSelected points all of them at another tab's settings. On load, the tab settings are
 * initialized and the grouped controls are built once. Later view-model changes only refresh the
 * existing buttons. Each edit arrives through HotkeySet: a cleared key is removed from both maps,
 * a new key is checked for conflicts first, and a rejected key is reported and the button
 * reverted.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using HotKeys;
using HotKeysDefinition;
using LocalizationGlobal.Localization;

namespace Clay4Rhino.UI.CustomUserControls.Hotkeys
{
  public partial class HotkeysBaseControl : UserControl
  {
    /// <summary>
    /// Cast from the DataContext in the constructor, so the XAML must supply a HotkeysViewModel
    /// there; another type throws and a null DataContext leaves this null.
    /// </summary>
    public HotkeysViewModel HotkeysViewModel;

    public HotkeysBaseControl()
    {
      InitializeComponent();
      HotkeysViewModel = (HotkeysViewModel)DataContext;
    }


    /// <summary>
    /// Indexes TabSettings by TabSelected on every access, so a tab change between two reads yields
    /// different settings objects.
    /// </summary>
    private HotkeysSettings CurrentHotkeySettings
    {
      get { return HotkeysViewModel.TabSettings[HotkeysViewModel.TabSelected]; }
      set { HotkeysViewModel.TabSettings[HotkeysViewModel.TabSelected] = value; }
    }


    private void BuildGroupsSplitter()
    {
      GroupsPanel.Children.Clear();
      // Groups and rows are created in enumeration order, and SetCheckBoxForOthers later walks the
      // panels by these same positions.
      foreach (var uiCategory in CurrentHotkeySettings.UiCommands)
      {
        var hkGroupControl = new HotkeysGroupControl
        {
          GroupTitle = { Text = EnumsToString.ToFriendlyString(uiCategory.Key) }
        };

        foreach (var command in uiCategory.Value)
        {
          var hkSingleControl = new HotkeysSingleControl(command.Value);
         hkSingleControl.SetHotkeyButton(CurrentHotkeySettings.CommandToHotKeyDictionary.ContainsKey(command.Value.Id)
                                            ? CurrentHotkeySettings.CommandToHotKeyDictionary[command.Value.Id]
                                            : null);
          hkSingleControl.HotkeySet += AttributedHotKeySet;

          hkGroupControl.CommandsPanel.Children.Add(hkSingleControl);
        }

        GroupsPanel.Children.Add(hkGroupControl);
      }
    }


    /// <summary>
    /// Item1 is the edited command and Item2 its new hotkey, with null meaning it was cleared.
    /// CommandToHotKeyDictionary maps command id to hotkey and ModesHotkeys maps mode and hotkey
    /// back to command id; each branch updates both.
    /// </summary>
    private void AttributedHotKeySet(object sender, Tuple<HotKeysDefinition.HotKeysDefinition, Hotkey> hotKeyEventArgs)
    {
      if (hotKeyEventArgs.Item2 == null)
      {
        // The hotkey attribution has been erased
        if (CurrentHotkeySettings.CommandToHotKeyDictionary.ContainsKey(hotKeyEventArgs.Item1.Id))
        {
          if (CurrentHotkeySettings.ModesHotkeys.ContainsKey(hotKeyEventArgs.Item1.Mode))
          {
            CurrentHotkeySettings.ModesHotkeys[hotKeyEventArgs.Item1.Mode]
              .Remove(CurrentHotkeySettings.CommandToHotKeyDictionary[hotKeyEventArgs.Item1.Id]);
          }
          CurrentHotkeySettings.CommandToHotKeyDictionary.Remove(hotKeyEventArgs.Item1.Id);
        }

        return;
      }


      Guid id;
      if (IsHotkeyNotConflicting(hotKeyEventArgs, out id))
      {
        // A hotkey that passed the check but is not defined changes nothing, so the previous
        // assignment stays.
        if (!(hotKeyEventArgs.Item2.IsDefined())) return;
        // The old hotkey leaves the mode map before the new one is stored, so the command does not
        // hold two keys in its mode.
        if (CurrentHotkeySettings.CommandToHotKeyDictionary.ContainsKey(hotKeyEventArgs.Item1.Id))
        {
          Hotkey oldHotkey = CurrentHotkeySettings.CommandToHotKeyDictionary[hotKeyEventArgs.Item1.Id];
          if (CurrentHotkeySettings.ModesHotkeys.ContainsKey(hotKeyEventArgs.Item1.Mode))
          {
            if (CurrentHotkeySettings.ModesHotkeys[hotKeyEventArgs.Item1.Mode].ContainsKey(oldHotkey))
            {
              CurrentHotkeySettings.ModesHotkeys[hotKeyEventArgs.Item1.Mode].Remove(oldHotkey);
            }
          }
          bool removing = CurrentHotkeySettings.CommandToHotKeyDictionary.Remove(hotKeyEventArgs.Item1.Id);
        }
          CurrentHotkeySettings.CommandToHotKeyDictionary.Add(hotKeyEventArgs.Item1.Id, hotKeyEventArgs.Item2); 
        
        if (!CurrentHotkeySettings.ModesHotkeys.ContainsKey(hotKeyEventArgs.Item1.Mode))
        {
          CurrentHotkeySettings.ModesHotkeys.Add(hotKeyEventArgs.Item1.Mode, new Dictionary<Hotkey, Guid>());
        }

        // Dictionary.Add throws on a key already present, so this depends on the conflict check
        // above.
        CurrentHotkeySettings.ModesHotkeys[hotKeyEventArgs.Item1.Mode].Add(hotKeyEventArgs.Item2, hotKeyEventArgs.Item1.Id);
      }
      else
      {
        string commandNameWithConflictingHotkey = CurrentHotkeySettings.CommandToAttributes[id].TitleExecute(id);
        string commandNameTargeted = CurrentHotkeySettings.CommandToAttributes[hotKeyEventArgs.Item1.Id].TitleExecute(hotKeyEventArgs.Item1.Id);
        System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(string.Format(Localize.sThe_HotKey_for_the_command_0_is_already_defined_into_the_command_1, commandNameTargeted, commandNameWithConflictingHotkey));

        // Reverts the sender's button to the stored hotkey, or to empty if the command had none.
        var hkSingleControl = (HotkeysSingleControl)sender;
        if (CurrentHotkeySettings.CommandToHotKeyDictionary.ContainsKey(hotKeyEventArgs.Item1.Id))
        {
          hkSingleControl.SetHotkeyButton(CurrentHotkeySettings.CommandToHotKeyDictionary[hotKeyEventArgs.Item1.Id]);
        }
        else
        {
          hkSingleControl.SetHotkeyButton(null);
        }
      }
    }



    /// <summary>
    /// Returns true when the hotkey may be used; on false, commandId is the command that already
    /// owns it. Key 0 is accepted without lookup. CommandMode commands are checked against every
    /// mode, others against CommandMode and their own mode.
    /// </summary>
    private bool IsHotkeyNotConflicting(Tuple<HotKeysDefinition.HotKeysDefinition, Hotkey> hotKeyEventArgs, out Guid commandId)
    {
      commandId = Guid.Empty;

      if (hotKeyEventArgs.Item2.Key == 0)
        return true;

      if (hotKeyEventArgs.Item1.Mode == HotKeysDefinition.DefaultModes.CommandMode)
      {
        bool result = true;
        foreach (var modeType in typeof(DefaultModes).GetEnumValues())
        {
          // The && short-circuits after the first conflict, so later modes are skipped and
          // commandId keeps the owner found there instead of being reset to Guid.Empty.
          result = result && HasConflictHandleMode((DefaultModes)modeType, hotKeyEventArgs, out commandId);
        }
        return result;
      }

      if (!HasConflictHandleMode(DefaultModes.CommandMode, hotKeyEventArgs, out commandId))
        return false;
     
      return HasConflictHandleMode(hotKeyEventArgs.Item1.Mode, hotKeyEventArgs, out commandId);
    }

    /// <summary>
    /// Returns true when commandMode has no owner for this hotkey; otherwise it returns false and
    /// reads that owner from ModesHotkeys into commandId.
    /// </summary>
    private bool HasConflictHandleMode(DefaultModes commandMode, Tuple<HotKeysDefinition.HotKeysDefinition, Hotkey> hotKeyEventArgs, out Guid commandId)
    {
      commandId = Guid.Empty;
      if (CurrentHotkeySettings.IsAlreadyDefined(commandMode, hotKeyEventArgs))
      {
        commandId = CurrentHotkeySettings.ModesHotkeys[commandMode][hotKeyEventArgs.Item2];
        return false;
      }
      return true;
    }

    private void UserControlLoaded(object sender, RoutedEventArgs e)
    {
      // Runs first because BuildGroupsSplitter reads CurrentHotkeySettings from TabSettings.
      HotkeysViewModel.InitializeTabSettings();
      HotkeyTabs.SelectedIndex = App.Settings.ClaySettings.HotkeyConfigActive;
      SetTabControlSelection();

      HotkeysViewModel.PropertyChanged += HotkeysViewModelOnPropertyChanged;
      BuildGroupsSplitter();
    }


    /// <summary>
    /// The i-th group is read as category value i and the j-th row as command index j. For example,
    /// the second row of the first group looks up UiCommands[(UiCategory)0][1], so the panel order
    /// from BuildGroupsSplitter must hold.
    /// </summary>
    private void SetCheckBoxForOthers(StackPanel stackPanelUiSplitter, HotkeysSettings hotkeysSettings)
    {
      int indexUiCat = 0;
      foreach (HotkeysGroupControl hkGroupControl in stackPanelUiSplitter.Children)
      {
        int indexCommand = 0;
        foreach (HotkeysSingleControl hkSingleControl in hkGroupControl.CommandsPanel.Children)
        {
          var command = hotkeysSettings.UiCommands[(UiCategory)indexUiCat][indexCommand];
          if (hotkeysSettings.CommandToHotKeyDictionary.ContainsKey(command.Id))
          {
            hkSingleControl.SetHotkeyButton(hotkeysSettings.CommandToHotKeyDictionary[command.Id]);
          }
          else
          {
            hkSingleControl.SetHotkeyButton(null);
          }
          indexCommand++;
        }
        indexUiCat++;
      }
    }


    private void HotkeysViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
    {
      SetTabControlSelection();
      SetCheckBoxForOthers(GroupsPanel, CurrentHotkeySettings);
    }

    private void SetTabControlSelection()
    {
      // Checked only when the shown tab is the configuration stored as active in the application
      // settings.
      ActiveCheckBox.IsChecked = HotkeysViewModel.TabSelected == App.Settings.ClaySettings.HotkeyConfigActive;
    }
  }


}
