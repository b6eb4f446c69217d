using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace App.Views
{
    internal sealed class CloudAccountsDialogView : UserControl, System.Windows.Markup.IComponentConnector
    {
        CloudAccountsDialogViewModel viewModel;

        internal CloudAccountsDialogView RootView;

        internal NeatView.Controls.EnhancedListView FileList;

        internal NeatView.Controls.SubDialogOverlay SubDialog;

        bool contentLoaded;

        public CloudAccountsDialogView(CloudAccountsDialogViewModel dataContext)
        {
            SetViewModel(dataContext);
            base.DataContext = dataContext;
            this.InitializeComponent();
        }

        public CloudAccountsDialogViewModel GetViewModel()
        {
            return viewModel;
        }

        public void SetViewModel(CloudAccountsDialogViewModel value)
        {
            viewModel = value;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }

            contentLoaded = true;
            Uri resourceLocator = new Uri(StringTable.Lookup(807479735), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateHandler(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    RootView = (CloudAccountsDialogView)target;
                    break;
                case 2:
                    FileList = (NeatView.Controls.EnhancedListView)target;
                    break;
                case 3:
                    SubDialog = (NeatView.Controls.SubDialogOverlay)target;
                    break;
                default:
                    contentLoaded = true;
                    break;
            }
        }
    }
}
