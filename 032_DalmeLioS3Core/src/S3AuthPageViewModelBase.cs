using GalaSoft.MvvmLight;
using NeatView.Controls;
using System.Reflection;
using System.Runtime.CompilerServices;

using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Misc;

using DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;

namespace DalmeLio.S3Core
{
    /// <summary>
    /// Base for the provider-specific sign-in pages of S3-compatible storage.
    ///
    /// Access and Secret keys are issued in the provider console (or generated
    /// in the storage backend: MinIO, Garage, Ceph ...). There is no browser
    /// sign-in involved, so this is plain password auth over the shared
    /// username/password page skeleton.
    /// </summary>
    [Obfuscation(Exclude = true, Feature = "renaming")]
    public abstract class S3AuthPageViewModelBase : PasswordAuthPageViewModel
    {
        protected S3AuthPageViewModelBase(Dialogs.ViewModels.Wizards.AddAccountWizardContext wizard) : base(wizard)
        {
        }

        protected override NeatView.Controls.SubDialogOverlay DialogOverlay
        {
            // Looks the overlay up by name in the bound control; null until a control named
            // "SubDialogOverlay" exists.
            get { return (Control as System.Windows.FrameworkElement)?.FindName("SubDialogOverlay") as NeatView.Controls.SubDialogOverlay; }
        }

        /// <summary>
        /// Gets the initial region.
        /// </summary>
        protected virtual string DefaultRegion
        {
            // Returned while no region has been entered; subclasses may override it.
            get { return "us-east-1"; }
        }

        protected virtual bool RequiresRegion
        {
            get { return false; }
        }

        protected override bool OnCanTestConnection()
        {
            // When a region is required, a blank one disables the connection test.
            return base.OnCanTestConnection()
                && (!RequiresRegion || !string.IsNullOrWhiteSpace(Region));
        }

        string _region;

        public string Region
        {
            // Setting null restores the default, so Region never reads null unless DefaultRegion
            // is null.
            get { return _region ?? DefaultRegion; }
            set { Set(ref _region, value); }
        }

        string _accountId;

        /// <summary>
        /// Provider account id.
        /// </summary>
        public string AccountId
        {
            get { return _accountId; }
            set { Set(ref _accountId, value); }
        }

        string _endpoint;

        /// <summary>
        /// Full endpoint host for generic S3-compatible backends (MinIO, Garage...).
        /// </summary>
        public string Endpoint
        {
            get { return _endpoint; }
            set { Set(ref _endpoint, value); }
        }

        string _bucket;

        /// <summary>
        /// Bucket bound to the account. Needed where the access key cannot
        /// list buckets.
        /// </summary>
        public string Bucket
        {
            get { return _bucket; }
            set { Set(ref _bucket, value); }
        }

        bool _useHttp;

        public bool UseHttp
        {
            get { return _useHttp; }
            set { Set(ref _useHttp, value); }
        }

        private void Set(ref string field, string value, [CallerMemberName] string prop = null)
        {
            // Equal values raise no change notification, so bindings are not updated for no-op
            // writes.
            if (field == value) return;
            field = value;
            RaisePropertyChanged(prop);
        }

        private void Set(ref bool field, bool value, [CallerMemberName] string prop = null)
        {
            if (field == value) return;
            field = value;
            RaisePropertyChanged(prop);
        }
    }
}
