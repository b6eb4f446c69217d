using System.Windows;

// The chevron glyphs (Content/ResourceKeys_Dialogs) are found in this assembly's Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
