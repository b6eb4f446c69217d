/*
 * Hosts playback. The constructor sets a VideoPlaybackViewModel as DataContext, registers the
 * converters the XAML refers to by key, runs BuildUp and loads the XAML. It then hooks Loaded and
 * MouseMove to view-model commands, and may switch the process to software rendering.
 */
using DalmeLio.Apps.Settings;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using VideoPlayer.Converters;

namespace VideoPlayer;

public partial class Player : UserControl
{
    public Player(App app)
    {
        DataContext = new VideoPlaybackViewModel(app, this);

        // The converters must be in Resources before InitializeComponent, so that resource lookups
        // made while the XAML loads can find their keys.
        InitializeResources();

        this.BuildUp();

        InitializeComponent();

        // Nothing else runs these view-model commands: Loaded wires the named parts and starts
        // playback; MouseMove shows the cursor again after the idle timer has hidden it.
        Loaded += (sender, e) => ((VideoPlaybackViewModel)DataContext).LoadedCommand.Execute(e);
        MouseMove += (sender, e) => ((VideoPlaybackViewModel)DataContext).MouseMoveCommand.Execute(e);

         // RenderOptions.ProcessRenderMode is process-wide, so the software-only setting affects
         // every WPF window in the process, not just this player.
         if (SettingsService.GetSettings<SettingsApps>().VideoDecodeMode == VideoDecodeMode.SoftwareOnly)
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
    }

    private void InitializeResources()
    {
        Resources.Add(StringDecryptor.GetString(689387584), new ProgressToStateConverter(this));
        Resources.Add(StringDecryptor.GetString(689387939), new ReversedThemeResourceConverter(this));
        Resources.Add(StringDecryptor.GetString(689387908), new InvertedThemeResourceConverter(this));
        Resources.Add(StringDecryptor.GetString(689388001), new BoolToThemeResourceConverter(this));
        Resources.Add(StringDecryptor.GetString(689387971), new NullVisibilityConverter());
    }


    public ISettingsService SettingsService { get; set; }

}
