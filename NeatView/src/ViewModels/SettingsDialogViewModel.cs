using System;
using System.Windows;

namespace NeatView.ViewModels
{
    /// <summary>A page of a settings dialog whose view is T.</summary>
    public class SettingsDialogViewModel<T> : DialogViewModel<T> where T : FrameworkElement
    {
    }
}
