/*
 * Hosts the settings dialog with five tab pages, each built through BuildUp, and lets callers open
 * a page by its view-model type. SelectSection first looks for the page among the dialog's
 * top-level tabs, then among pages nested in parent groups.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DalmeLio.Core.Misc;
using NeatView.ViewModels;

namespace DalmeLio.ViewModels.Settings
{
    public class SettingsPageDialogViewModel : SettingsPageViewModel
    {
        public SettingsPageDialogViewModel()
        {
            Items = new ObservableCollection<DialogViewModel>
            {
                new CommonSettingsPageViewModel().BuildUp(),
                new BrowserSettingsPageViewModel().BuildUp(),
                new TransferSettingsPageViewModel().BuildUp(),
                new ShareSettingsPageViewModel().BuildUp(),
                new LicenseSettingsPageViewModel().BuildUp()
            };
        }

        public void SelectSection(Type settingsPageType)
        {
            // Until the dialog's tab control exists there is nothing to select, so the call does
            // nothing.
            if (Dialog.TabControl == null) return;

            var sections = Dialog.TabControl.Items.OfType<DialogViewModel>();

            var section = sections.FirstOrDefault(q => q.GetType() == settingsPageType);

            if (section == null)
            {
                foreach (var group in sections.OfType<ParentSettingsDialogViewModel>())
                {
                    section = group.Items.FirstOrDefault(q => q.GetType() == settingsPageType);

                    if (section != null)
                    {
                        // A nested page is not a tab of its own, so the parent group tab that
                        // holds it is selected instead.
                        section = group;
                        break;
                    }
                }
            }

            // When no page matches, the current tab stays selected.
            if (section != null)
            {
                Dialog.TabControl.SelectedIndex = Dialog.TabControl.Items.IndexOf(section);
            }
        }
    }
}
