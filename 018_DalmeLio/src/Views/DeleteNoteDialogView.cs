using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using DalmeLio;
using DalmeLio.ViewModels.Notes;

namespace Views;

sealed class DeleteNoteDialogView : UserControl, IComponentConnector
{
    internal Button ConfirmButton;
    private bool contentLoaded;

    #region constructor

    internal DeleteNoteDialogView(DeleteNoteDialogViewModel viewModel)
    {
        DataContext = viewModel;

        this.InitializeComponent();
    }

    #endregion

    #region public void InitializeComponent()

    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    public void InitializeComponent() {
        if (contentLoaded) {
            return;
        }
        contentLoaded = true;
        System.Uri resourceLocater = new System.Uri(StringTable.Lookup(-1905638516), System.UriKind.Relative);
        System.Windows.Application.LoadComponent(this, resourceLocater);
    }
    
    #endregion
    
    #region IComponentConnector.Connect

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
        if (connectionId == 1)
        {
            this.ConfirmButton = ((System.Windows.Controls.Button)(target));
            return;
        }
        this.contentLoaded = true;
    }

    #endregion
}
