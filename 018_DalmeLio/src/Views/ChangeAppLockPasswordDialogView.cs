using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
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
using DalmeLio.ViewModels.AppLock;

namespace Views;

sealed class ChangeAppLockPasswordDialogView : UserControl, IComponentConnector
{
    internal PasswordBox CurrentPasswordBox;
    internal PasswordBox NewPasswordBox;
    internal PasswordBox ConfirmPasswordBox;
    private bool contentLoaded;

    #region constructor

    internal ChangeAppLockPasswordDialogView(ChangeAppLockPasswordDialogViewModel viewModel)
    {
        DataContext = viewModel;

        this.InitializeComponent();
    }

    #endregion

    #region public void InitializeComponent()

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent() {
        if (contentLoaded) {
            return;
        }
        contentLoaded = true;
        System.Uri resourceLocater = new System.Uri(StringTable.Lookup(-1905639422), System.UriKind.Relative);
        System.Windows.Application.LoadComponent(this, resourceLocater);
    }
    
    #endregion
    
    #region IComponentConnector.Connect

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
        switch (connectionId)
        {
        case 1:
            this.CurrentPasswordBox = ((System.Windows.Controls.PasswordBox)(target));
            return;
        case 2:
            this.NewPasswordBox = ((System.Windows.Controls.PasswordBox)(target));
            return;
        case 3:
            this.ConfirmPasswordBox = ((System.Windows.Controls.PasswordBox)(target));
            return;
        }
        this.contentLoaded = true;
    }

    #endregion
}
