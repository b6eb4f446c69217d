/*
 * Hosts the archive viewer. It builds the load view model from the app and this control, and sets
 * it as DataContext before InitializeComponent so the XAML bindings have it from the start. The
 * control takes keyboard focus during initialization.
 */
using System.Windows.Controls;
using DalmeLio.Apps.ViewModels;
using DalmeLio.Core.Misc;
using NeatView.Controls;

namespace ZipViewer
{
   public partial class Viewer : UserControl
   {
      public Viewer(App app)
      {
         var viewModel = new ZipViewerLoadViewModel(app, this).BuildUp();
         DataContext = viewModel;
         InitializeComponent();
         // The archive dialog opens when the view is loaded.
         Loaded += (sender, e) => viewModel.LoadedCommand.Execute(e);
         Focusable = true;
      }

      protected override void OnInitialized(System.EventArgs e)
      {
         Focus();
         base.OnInitialized(e);
      }
   }
}
