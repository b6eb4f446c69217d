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
         DataContext = new ZipViewerLoadViewModel(app, this).BuildUp();
         InitializeComponent();
         // Lets the control take focus once initialised, so key presses reach it.
         Focusable = true;
      }

      protected override void OnInitialized(System.EventArgs e)
      {
         Focus();
         base.OnInitialized(e);
      }
   }
}
