// Stand-in for CefSharp.Wpf's CefSettings (Chromium is not served here): the settings object the
// program hands to Cef.Initialize.
namespace CefSharp.Wpf
{
    public class CefSettings : CefSettingsBase
    {
    }
}
