/*
 * Presents the details of an activated license: tier, type and licensee. The tier is visible only
 * for one brand, and a continue command closes the dialog.
 */
using System.Windows.Input;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Dialogs.Views.License;
using DalmeLio.Models.License;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels.License
{
    public class LicenseActivatedViewModel : DialogViewModel<LicenseActivatedDialog>
    {
        private readonly LicenseInfo _license;

        public LicenseActivatedViewModel(LicenseInfo info)
        {
            _license = info;
        }

        public override string Title
        {
            get { return Loc.Get("App.License.Activated"); }
        }

        public override object Icon
        {
            get { return FlatIcon.Get("standard_activity"); }
        }

        public ICommand ContinueCommand
        {
            get { return new DelegateCommand(Continue); }
        }

        public string Tier
        {
            // Falls back to "..." when the license has no tier, and Type and RegisteredTo do the
            // same.
            get { return _license.Tier ?? "..."; }
        }

        /// <summary>
        /// Tier is shown only when the brand name is exactly "dalmelio", compared case-sensitively.
        /// </summary>
        public bool IsTierVisible
        {
            get { return string.Equals(ServiceEndpoints.BrandName, "dalmelio", System.StringComparison.Ordinal); }
        }


        public string Type
        {
            get { return _license.Type ?? "..."; }
        }

        public string RegisteredTo
        {
            get { return _license.LicensedTo ?? "..."; }
        }

        private void Continue()
        {
            // Closes with a true result, so the caller can tell Continue apart from other ways of
            // closing.
            base.CloseDialog(true);
        }
    }
}
