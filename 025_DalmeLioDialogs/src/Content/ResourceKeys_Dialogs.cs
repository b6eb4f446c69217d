using System.Windows;

namespace DalmeLio.Dialogs.Content
{
	/// <summary>
	/// Keys of the resources this assembly defines in Themes/Generic.xaml; FindResource reaches
	/// them through the assembly's theme dictionary.
	/// </summary>
	public static class ResourceKeys_Dialogs
	{
		public static readonly ComponentResourceKey GlyphChevronUp = new ComponentResourceKey(typeof(ResourceKeys_Dialogs), nameof(GlyphChevronUp));

		public static readonly ComponentResourceKey GlyphChevronDown = new ComponentResourceKey(typeof(ResourceKeys_Dialogs), nameof(GlyphChevronDown));
	}
}
