/*
 * A modal prompt that sets DialogResult to true on OK and false on Cancel. The caller then reads
 * Password, which is the text box's contents as typed.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using NeatView.Controls;

namespace FTP.Windows;

/// <summary>
/// Interaction logic for PasswordPrompt.xaml
/// </summary>
public partial class PasswordPrompt : CustomChromeWindow
{
    public PasswordPrompt()
    {
        InitializeComponent();
    }

    public string Password => PasswordTextBox.Text;

    void OnButtonOk(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    void OnButtonCancel(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
