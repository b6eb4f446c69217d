using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace NeatView.Misc
{
    /// <summary>
    /// The application's skin. The base skins are Light and Dark; any other skin (a skin file,
    /// e.g. "DarkCode.ftpieskin") is drawn over the base its name says (Dark when the name
    /// contains "dark", otherwise Light). A licence gate (SkinGate) may refuse skins that are no
    /// base skin; ChangeSkin then falls back to the base.
    /// Resources: the base dictionary /NeatView;component/Themes/Skins/{Base}.xaml and, for a
    /// skin file, the ResourceDictionary in Skins/{name} beside the program, when present.
    /// </summary>
    public sealed class AppSkin
    {
        public const string SkinLight = "Light";
        public const string SkinDark = "Dark";

        public static string LightModeSkin => SkinLight;
        public static string DarkModeSkin => SkinDark;

        public static AppSkin Current { get; } = new AppSkin();

        private ResourceDictionary _baseResources;
        private ResourceDictionary _skinResources;

        private AppSkin()
        {
        }

        /// <summary>The current skin's name.</summary>
        public string Skin { get; private set; } = SkinLight;

        /// <summary>The base (Light or Dark) of the current skin.</summary>
        public string Base => BaseOf(Skin);

        public bool IsDark => Base == SkinDark;

        public bool IsLight => Base == SkinLight;

        /// <summary>Asks whether a skin may be used (e.g. by licence); null allows all.</summary>
        public Func<string, bool> SkinGate { get; set; }

        public event EventHandler SkinChanged;

        public bool IsBase(string skin) =>
            string.Equals(skin, SkinLight, StringComparison.OrdinalIgnoreCase) || string.Equals(skin, SkinDark, StringComparison.OrdinalIgnoreCase);

        public string BaseOf(string skin)
        {
            if (string.IsNullOrEmpty(skin))
                return SkinLight;
            if (string.Equals(skin, SkinDark, StringComparison.OrdinalIgnoreCase))
                return SkinDark;
            if (string.Equals(skin, SkinLight, StringComparison.OrdinalIgnoreCase))
                return SkinLight;
            return skin.IndexOf("dark", StringComparison.OrdinalIgnoreCase) >= 0 ? SkinDark : SkinLight;
        }

        /// <summary>True when the gate refuses the skin (base skins are never gated).</summary>
        public bool IsGated(string skin) => !IsBase(skin) && SkinGate != null && !SkinGate(skin);

        /// <summary>Switches to the skin (its base when gated) and announces the change.</summary>
        public void ChangeSkin(string skin)
        {
            if (string.IsNullOrEmpty(skin))
                skin = SkinLight;
            if (IsGated(skin))
                skin = BaseOf(skin);
            if (IsBase(skin))
                skin = BaseOf(skin);

            var changed = !string.Equals(Skin, skin, StringComparison.Ordinal);
            Skin = skin;

            if (GuiUtils.WpfPresent)
                ApplyResources();

            if (changed)
                SkinChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ApplyResources()
        {
            var app = Application.Current;
            if (app == null)
                return;
            if (!app.Dispatcher.CheckAccess())
            {
                app.Dispatcher.Invoke(ApplyResources);
                return;
            }

            var merged = app.Resources.MergedDictionaries;
            if (_baseResources != null)
                merged.Remove(_baseResources);
            if (_skinResources != null)
                merged.Remove(_skinResources);
            _baseResources = null;
            _skinResources = null;

            try
            {
                _baseResources = new ResourceDictionary
                {
                    Source = new Uri("/NeatView;component/Themes/Skins/" + Base + ".xaml", UriKind.Relative),
                };
                merged.Add(_baseResources);
            }
            catch (IOException)
            {
                _baseResources = null;
            }

            if (IsBase(Skin))
                return;

            var file = Path.Combine(AppContext.BaseDirectory, "Skins", Skin);
            if (!File.Exists(file))
                return;

            try
            {
                using var stream = File.OpenRead(file);
                if (XamlReader.Load(stream) is ResourceDictionary skinResources)
                {
                    _skinResources = skinResources;
                    merged.Add(skinResources);
                }
            }
            catch (XamlParseException)
            {
                _skinResources = null;
            }
        }
    }
}
