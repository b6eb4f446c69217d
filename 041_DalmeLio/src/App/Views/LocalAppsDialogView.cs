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
    internal sealed class LocalAppsDialogView : UserControl, System.Windows.Markup.IComponentConnector
    {
        internal NeatView.Controls.SubDialogOverlay Overlay;

        bool contentLoaded;

        public LocalAppsDialogView(LocalAppsDialogViewModel viewModel)
        {
            base.DataContext = viewModel;
            this.InitializeComponent();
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
            Uri resourceLocator = new Uri(StringTable.Lookup(807480325), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode]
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
