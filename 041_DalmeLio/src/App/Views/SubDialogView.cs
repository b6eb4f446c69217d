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
    public sealed class SubDialogView : UserControl, System.Windows.Markup.IComponentConnector
    {
        internal NeatView.Controls.SubDialogOverlay Overlay;

        bool contentLoaded;

        public SubDialogView(LicenseDialogViewModel viewModel)
        {
            base.DataContext = viewModel;
            this.InitializeComponent();
        }

        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }

            contentLoaded = true;
            Uri resourceLocator = new Uri(StringTable.Lookup(807479438), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 1)
            {
                Overlay = (NeatView.Controls.SubDialogOverlay)target;
            }
            else
            {
                contentLoaded = true;
            }
        }
    }
}
