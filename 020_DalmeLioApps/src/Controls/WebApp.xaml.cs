/*
 * Hosts a web app's WPF view and takes its WebAppViewModel as the DataContext before the XAML is
 * loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DalmeLio.Apps.ViewModels;

namespace DalmeLio.Apps.Controls
{
    /// <summary>
    /// Interaction logic for WebApp.xaml
    /// </summary>
    public partial class WebApp : UserControl
    {
        public WebApp(WebAppViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
