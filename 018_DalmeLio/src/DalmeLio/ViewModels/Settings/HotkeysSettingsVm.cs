/*
 * Shows the hotkey settings page: one HotkeyGroupVm per GroupKey, each holding a HotkeyItemVm for
 * every action, all backed by HotkeyMap. After any edit or reset, items call RefreshOverrideState.
 * It revalidates every item, both for conflicts between actions and for clashes with global
 * hotkeys from the common, screenshot and recording settings, found by LookupGestureName. It then
 * refreshes HasOverrides and the reset commands' enabled state. A locale change relocalizes every
 * group and reruns validation.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using DalmeLio.Browser.Hotkeys;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Models;
using NeatView.Controls;
using NeatView.Misc;
using Views;

namespace DalmeLio.ViewModels.Settings
{
    public class HotkeysSettingsVm : SettingsPageDialogViewModel<HotkeysSettingsView, SettingsHotkeys>
    {
        private readonly ObservableCollection<HotkeyGroupVm> groups;

        public HotkeysSettingsVm()
        {
            // GroupBy keeps the order in which each group key first appears in HotkeyActions.All.
            groups = new ObservableCollection<HotkeyGroupVm>(
                HotkeyActions.All.GroupBy(a => a.GroupKey).Select(BuildGroup));

            // Must run after groups is assigned, because it enumerates Groups.
            RefreshOverrideState();

            Loc.Current.PropertyChanged += OnLocaleChanged;
        }

        public override string Title => Loc.Get(global::StringTable.Lookup(-1905626489));
        public override object Icon => FlatIcon.Get(global::StringTable.Lookup(-1905626462));

        public ObservableCollection<HotkeyGroupVm> Groups => groups;

        public ICommand ResetAllCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Clearing the map and then RefreshFromMap on each item drops stale error text
                    // before the revalidation below.
                    HotkeyMap.ResetAll();
                    foreach (var group in Groups)
                        foreach (var item in group.Items)
                            item.RefreshFromMap();
                    RefreshOverrideState();
                }, () => HasOverrides);
            }
        }

        public bool HasOverrides => Settings.Overrides.Count > 0;

        internal void RefreshOverrideState()
        {
            // Every item is rechecked, because changing one binding can create or remove a
            // conflict reported on another item.
            var items = Groups.SelectMany(g => g.Items).ToList();
            foreach (var item in items)
                item.ValidateShortcut();
            RaisePropertyChanged(() => HasOverrides);
            // Re-evaluate the reset command's CanExecute so the Reset buttons
            // flip from enabled to disabled the instant the last override is dropped.
            GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested, true);
        }

        internal string LookupGestureName(HotkeyGesture gesture)
        {
            if (gesture == null) return null;

            // Settings are read on every call, so hotkeys changed on other settings pages are
            // taken into account.
            var common = SettingsProvider.Instance.GetSettings<SettingsCommon>();
            var screenshot = SettingsProvider.Instance.GetSettings<SettingsScreenshotTool>();
            var recording = SettingsProvider.Instance.GetSettings<SettingsScreenRecordingTool>();

            // The four screenshot entries share one name key, and so do the four recording
            // entries, so a match names the tool, not the specific hotkey.
            var candidates = new[]
            {
                (common.GlobalOpenHotKey, global::StringTable.Lookup(-1905625480)),
                (screenshot.GlobalHotKey, global::StringTable.Lookup(-1905626441)),
                (screenshot.FullScreenHotKey, global::StringTable.Lookup(-1905626441)),
                (screenshot.RegionHotKey, global::StringTable.Lookup(-1905626441)),
                (screenshot.WindowHotKey, global::StringTable.Lookup(-1905626441)),
                (recording.GlobalHotKey, global::StringTable.Lookup(-1905626528)),
                (recording.FullScreenHotKey, global::StringTable.Lookup(-1905626528)),
                (recording.RegionHotKey, global::StringTable.Lookup(-1905626528)),
                (recording.WindowHotKey, global::StringTable.Lookup(-1905626528)),
            };

            foreach (var (text, locKey) in candidates)
            {
                // Text that doesn't parse is skipped; the first match in array order supplies the
                // name.
                if (HotkeyGesture.TryParse(text, out var parsed) && parsed.Equals(gesture))
                    return Loc.Get(locKey);
            }
            return null;
        }

        private HotkeyGroupVm BuildGroup(IGrouping<string, HotkeyAction> grouping)
        {
            return new HotkeyGroupVm(grouping.Key, grouping.Select(a => new HotkeyItemVm(a, this)));
        }

        private void OnLocaleChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignores every other property change. Problem messages are localized when they are
            // set, so RefreshOverrideState rebuilds them in the new language.
            if (e.PropertyName != global::StringTable.Lookup(-1905617718)) return;
            foreach (var group in Groups)
                group.Relocalize();
            RefreshOverrideState();
        }
    }
}
