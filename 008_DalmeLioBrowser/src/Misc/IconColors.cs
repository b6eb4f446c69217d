/*
 * Turns a file or directory extension into a frozen WPF Brush for coloring its icon. Field
 * initializers build the shared BrushConverter and the fallback brush first, and then the static
 * constructor fills Colors with extension-to-color-name pairs read through ResourceStringLoader.
 * GetColor looks the extension up in Colors and falls back to one hop through IconAliases.Aliases.
 * It returns the fallback brush when neither lookup yields a color name. A color name that does
 * resolve is parsed once by CreateFrozenBrush and kept in CachedBrushes, so each later request for
 * that name, from any extension, gets the same Brush instance.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace DalmeLio.Browser.Misc
{
    /// <summary>
    /// Class responsible for assigning colors for icons for known extensions
    /// </summary>
    public static class IconColors
    {                
        /// <summary>
        /// Maps an extension string to a color-name string that BrushConverter must be able to
        /// parse. The static constructor fills it before any caller can reach it. Because the
        /// setter is public, the whole dictionary can be swapped later, and GetColor reads whatever
        /// instance is current on each call. Keys use the default ordinal comparer, so two
        /// extensions that differ only in letter case are separate entries. If this is set to null,
        /// GetColor throws for every non-null extension.
        /// </summary>
        public static Dictionary<string, string> Colors { get; set; }

        /// <summary>
        /// Shared parser for every color string. Static field initializers run in declaration
        /// order, and DefaultFileBrush calls CreateFrozenBrush while it is being initialized, so
        /// this field must stay above it. If it were declared below, it would still be null at that
        /// moment and the whole type would fail to initialize.
        /// </summary>
        private static readonly BrushConverter BrushConverter = new BrushConverter();

        /// <summary>
        /// Cache of parsed brushes keyed by the color-name string, not by the extension. Many
        /// extensions that map to one color name therefore share one Brush object. Entries are only
        /// added and never removed, so the count stays at or below the number of distinct color
        /// names GetColor has been asked to resolve. The fallback brush is never stored here.
        /// </summary>
        private static readonly Dictionary<string, Brush> CachedBrushes = new Dictionary<string, Brush>();

        /// <summary>
        /// Brush returned for a null extension, an unmapped extension, or an alias whose target has
        /// no color. It is built once, during type initialization. If BrushConverter cannot parse
        /// its color string, every use of IconColors fails with a type-initialization error, not
        /// just the lookups that need the fallback. Its resource id is not among the value ids in
        /// Init, and it is kept apart from CachedBrushes, so a table entry with the same color text
        /// still gets its own separate Brush.
        /// </summary>
        private static readonly Brush DefaultFileBrush = CreateFrozenBrush(ResourceStringLoader.GetString(-1412329689));


        /// <summary>
        /// Create, freeze and return an immutable brush
        /// </summary>
        private static Brush CreateFrozenBrush(string colorName)
        {
            // ConvertFromString accepts the textual color forms that WPF markup accepts, such as
            // named colors and hex values, and throws for text it cannot parse. The cast is needed
            // because the converter returns object.
            var brush = (Brush)BrushConverter.ConvertFromString(colorName);
            // Freezing makes the brush immutable. That lets one cached instance be handed to many
            // icons and read from threads other than the one that created it. Without it, any
            // consumer could change the shared object, and the object would stay tied to its
            // creating thread's dispatcher.
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Get color value for given file/directory extension
        /// </summary>
        /// <param name="fileExtension">file extension</param>
        /// <returns>color for the file extension</returns>
        public static Brush GetColor(string fileExtension)
        {
            // Stays null unless one of the two lookups below finds a color name, and null is what
            // selects the fallback path. A Colors entry whose stored value is null therefore also
            // ends in DefaultFileBrush.
            string colorName = null;

            // The direct lookup runs first, so an extension that has both its own Colors entry and
            // an alias always gets its own color. A null extension skips both lookups, because
            // Dictionary.TryGetValue throws on a null key.
            if (fileExtension != null && Colors.TryGetValue(fileExtension, out string mappedColor))
            {
                colorName = mappedColor;
            }            
            else if (fileExtension != null && IconAliases.Aliases.TryGetValue(fileExtension, out string aliased))
            {
                // Only one alias hop is followed: the target is looked up in Colors but not again
                // in Aliases, so an alias that points at another alias gets the fallback brush.
                // Example: if Colors maps k1 to c1 and Aliases maps k2 to k1, then GetColor(k2)
                // misses Colors, finds k1 in Aliases, and reads c1 from Colors.
                if (Colors.TryGetValue(aliased, out string aliasedColor))
                    colorName = aliasedColor;
            }
            
            // unknown extension
            if (colorName == null)
            {
                // Returned without touching the cache, so unknown extensions never add entries to
                // CachedBrushes.
                return DefaultFileBrush;
            }          

            // To continue the example, the first GetColor(k2) misses here, parses c1 and stores
            // it. A later GetColor(k1) reaches this point with the same c1 and gets that same
            // Brush instance without parsing again.
            if (CachedBrushes.TryGetValue(colorName, out Brush existing))
            {
                return existing;
            }

            // If parsing throws, the exception reaches the caller and nothing is stored. The next
            // request for the same color name therefore tries again and fails the same way.
            var created = CreateFrozenBrush(colorName);
            // Uses the indexer, so storing a second brush under the same name replaces the entry
            // instead of throwing as Add would.
            CachedBrushes[colorName] = created;

            return created;
        }

        /// <summary>
        /// Runs once, on first access to any IconColors member, after all the static field
        /// initializers above have finished. By the time any caller can use GetColor or Colors, the
        /// table is fully filled. If Init throws, the runtime records the failure and every later
        /// access to the type raises TypeInitializationException.
        /// </summary>
        static IconColors()
        {
            // Created before Init runs because Init writes into it with the indexer and expects an
            // existing, empty dictionary.
            Colors = new Dictionary<string, string>();
            Init();
        }

        /// <summary>
        /// Each statement asks ResourceStringLoader for a key string and a value string by numeric
        /// id and stores the pair with the indexer, which makes two GetString calls per entry, all
        /// during type initialization. Because the indexer overwrites, if two key ids ever resolve
        /// to the same string, the later statement wins without any error. Many statements share a
        /// value id, so those extensions map to the same color string and, through CachedBrushes,
        /// to one shared Brush.
        /// </summary>
        private static void Init()
        {
            // Value id -1412329521 recurs on many later statements. Every key stored with it
            // resolves to the same color string, and after the first lookup they all share one
            // cached Brush.
            Colors[ResourceStringLoader.GetString(-1412329515)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412329473)] = ResourceStringLoader.GetString(-1412329495);
            // Uses the same value id as the first statement, so this key and that one resolve to
            // one color string. Whichever of the two GetColor resolves first creates the Brush,
            // and the other reuses it.
            Colors[ResourceStringLoader.GetString(-1412320358)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412329575)] = ResourceStringLoader.GetString(-1412329582);
            Colors[ResourceStringLoader.GetString(-1412329598)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412329541)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412329547)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412329890)] = ResourceStringLoader.GetString(-1412329910);
            Colors[ResourceStringLoader.GetString(-1412329862)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412329866)] = ResourceStringLoader.GetString(-1412329582);
            Colors[ResourceStringLoader.GetString(-1412329888)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412329958)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412329981)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412329923)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412329944)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412329949)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412329763)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412329769)] = ResourceStringLoader.GetString(-1412329791);
            Colors[ResourceStringLoader.GetString(-1412329743)] = ResourceStringLoader.GetString(-1412329749);
            Colors[ResourceStringLoader.GetString(-1412329829)] = ResourceStringLoader.GetString(-1412329835);
            Colors[ResourceStringLoader.GetString(-1412329851)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412329801)] = ResourceStringLoader.GetString(-1412329822);
            Colors[ResourceStringLoader.GetString(-1412330158)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412330116)] = ResourceStringLoader.GetString(-1412329822);
            Colors[ResourceStringLoader.GetString(-1412330121)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412330143)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412330213)] = ResourceStringLoader.GetString(-1412329822);
            Colors[ResourceStringLoader.GetString(-1412330218)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412330240)] = ResourceStringLoader.GetString(-1412329822);
            Colors[ResourceStringLoader.GetString(-1412319343)] = ResourceStringLoader.GetString(-1412330181);
            Colors[ResourceStringLoader.GetString(-1412319258)] = ResourceStringLoader.GetString(-1412329822);
            Colors[ResourceStringLoader.GetString(-1412330197)] = ResourceStringLoader.GetString(-1412330201);
            Colors[ResourceStringLoader.GetString(-1412330025)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412330047)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412329990)] = ResourceStringLoader.GetString(-1412329996);
            Colors[ResourceStringLoader.GetString(-1412320338)] = ResourceStringLoader.GetString(-1412329521);
            // Value id -1412330081 is used by this statement only. Unless another id resolves to
            // the same text, this key is the only one whose lookup creates that brush.
            Colors[ResourceStringLoader.GetString(-1412330012)] = ResourceStringLoader.GetString(-1412330081);
            Colors[ResourceStringLoader.GetString(-1412330097)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412330055)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412330061)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412330067)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412330408)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412330414)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412330420)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412330376)] = ResourceStringLoader.GetString(-1412330380);
            Colors[ResourceStringLoader.GetString(-1412330396)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412330482)] = ResourceStringLoader.GetString(-1412330436);
            Colors[ResourceStringLoader.GetString(-1412330452)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412330458)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412320026)] = ResourceStringLoader.GetString(-1412329582);
            Colors[ResourceStringLoader.GetString(-1412330284)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412330302)] = ResourceStringLoader.GetString(-1412330246);
            Colors[ResourceStringLoader.GetString(-1412330262)] = ResourceStringLoader.GetString(-1412329582);
            Colors[ResourceStringLoader.GetString(-1412330268)] = ResourceStringLoader.GetString(-1412330338);
            Colors[ResourceStringLoader.GetString(-1412330354)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412330312)] = ResourceStringLoader.GetString(-1412329835);
            Colors[ResourceStringLoader.GetString(-1412330318)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412330325)] = ResourceStringLoader.GetString(-1412330330);
            Colors[ResourceStringLoader.GetString(-1412320579)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412330682)] = ResourceStringLoader.GetString(-1412329554);
            // Value id -1412330646 appears here and on the next statement only, so exactly these
            // two keys share its color string.
            Colors[ResourceStringLoader.GetString(-1412330640)] = ResourceStringLoader.GetString(-1412330646);
            Colors[ResourceStringLoader.GetString(-1412330726)] = ResourceStringLoader.GetString(-1412330646);
            Colors[ResourceStringLoader.GetString(-1412330731)] = ResourceStringLoader.GetString(-1412330737);
            Colors[ResourceStringLoader.GetString(-1412330689)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412319349)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412330711)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412330717)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412330552)] = ResourceStringLoader.GetString(-1412329582);
            Colors[ResourceStringLoader.GetString(-1412330554)] = ResourceStringLoader.GetString(-1412330509);
            Colors[ResourceStringLoader.GetString(-1412330525)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412330614)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412330620)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412330574)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412330579)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412321271)] = ResourceStringLoader.GetString(-1412330246);
            Colors[ResourceStringLoader.GetString(-1412330918)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412330923)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412330929)] = ResourceStringLoader.GetString(-1412330181);
            Colors[ResourceStringLoader.GetString(-1412330896)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412330902)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412319565)] = ResourceStringLoader.GetString(-1412329822);
            Colors[ResourceStringLoader.GetString(-1412330906)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412330992)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412329611)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412319791)] = ResourceStringLoader.GetString(-1412330997);
            Colors[ResourceStringLoader.GetString(-1412330949)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412330955)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412330961)] = ResourceStringLoader.GetString(-1412329791);
            Colors[ResourceStringLoader.GetString(-1412330791)] = ResourceStringLoader.GetString(-1412330796);
            Colors[ResourceStringLoader.GetString(-1412330812)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412330754)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412320562)] = ResourceStringLoader.GetString(-1412329910);
            Colors[ResourceStringLoader.GetString(-1412330775)] = ResourceStringLoader.GetString(-1412329910);
            Colors[ResourceStringLoader.GetString(-1412330781)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412330851)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412330869)] = ResourceStringLoader.GetString(-1412330338);
            Colors[ResourceStringLoader.GetString(-1412330875)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412330832)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412330838)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412330844)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412331170)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412319252)] = ResourceStringLoader.GetString(-1412330246);
            Colors[ResourceStringLoader.GetString(-1412331192)] = ResourceStringLoader.GetString(-1412330246);
            // Value id -1412331197 is stored by this statement alone, so its brush is created only
            // when this key, or an alias that leads to it, is looked up.
            Colors[ResourceStringLoader.GetString(-1412319595)] = ResourceStringLoader.GetString(-1412331197);
            Colors[ResourceStringLoader.GetString(-1412319518)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412331149)] = ResourceStringLoader.GetString(-1412330246);
            Colors[ResourceStringLoader.GetString(-1412319247)] = ResourceStringLoader.GetString(-1412330246);
            Colors[ResourceStringLoader.GetString(-1412331154)] = ResourceStringLoader.GetString(-1412330246);
            Colors[ResourceStringLoader.GetString(-1412331240)] = ResourceStringLoader.GetString(-1412330246);
            Colors[ResourceStringLoader.GetString(-1412331245)] = ResourceStringLoader.GetString(-1412330246);
            Colors[ResourceStringLoader.GetString(-1412331250)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412331203)] = ResourceStringLoader.GetString(-1412330737);
            Colors[ResourceStringLoader.GetString(-1412331209)] = ResourceStringLoader.GetString(-1412331226);
            Colors[ResourceStringLoader.GetString(-1412331050)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412331072)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412331014)] = ResourceStringLoader.GetString(-1412330338);
            Colors[ResourceStringLoader.GetString(-1412331020)] = ResourceStringLoader.GetString(-1412330338);
            Colors[ResourceStringLoader.GetString(-1412319863)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412331026)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412331033)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412331119)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412331125)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412331131)] = ResourceStringLoader.GetString(-1412331073);
            Colors[ResourceStringLoader.GetString(-1412331089)] = ResourceStringLoader.GetString(-1412331431);
            Colors[ResourceStringLoader.GetString(-1412331447)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412331453)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412319755)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412319511)] = ResourceStringLoader.GetString(-1412331394);
            Colors[ResourceStringLoader.GetString(-1412331410)] = ResourceStringLoader.GetString(-1412331496);
            Colors[ResourceStringLoader.GetString(-1412319489)] = ResourceStringLoader.GetString(-1412331394);
            Colors[ResourceStringLoader.GetString(-1412320654)] = ResourceStringLoader.GetString(-1412331512);
            Colors[ResourceStringLoader.GetString(-1412331464)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412331470)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412331476)] = ResourceStringLoader.GetString(-1412331482);
            Colors[ResourceStringLoader.GetString(-1412319317)] = ResourceStringLoader.GetString(-1412331512);
            Colors[ResourceStringLoader.GetString(-1412320509)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412319323)] = ResourceStringLoader.GetString(-1412331512);
            Colors[ResourceStringLoader.GetString(-1412331306)] = ResourceStringLoader.GetString(-1412331431);
            Colors[ResourceStringLoader.GetString(-1412331328)] = ResourceStringLoader.GetString(-1412331431);
            Colors[ResourceStringLoader.GetString(-1412331270)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412331273)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412320974)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412331295)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412331365)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412331377)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412331329)] = ResourceStringLoader.GetString(-1412331351);
            Colors[ResourceStringLoader.GetString(-1412331687)] = ResourceStringLoader.GetString(-1412331692);
            Colors[ResourceStringLoader.GetString(-1412331708)] = ResourceStringLoader.GetString(-1412331651);
            Colors[ResourceStringLoader.GetString(-1412331667)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412331673)] = ResourceStringLoader.GetString(-1412329965);
            // This statement and the next are the only ones that store value id -1412331759, so
            // the two keys share one brush.
            Colors[ResourceStringLoader.GetString(-1412319529)] = ResourceStringLoader.GetString(-1412331759);
            Colors[ResourceStringLoader.GetString(-1412319551)] = ResourceStringLoader.GetString(-1412331759);
            Colors[ResourceStringLoader.GetString(-1412331775)] = ResourceStringLoader.GetString(-1412331714);
            Colors[ResourceStringLoader.GetString(-1412320038)] = ResourceStringLoader.GetString(-1412329582);
            Colors[ResourceStringLoader.GetString(-1412321225)] = ResourceStringLoader.GetString(-1412330246);
            Colors[ResourceStringLoader.GetString(-1412331730)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412331553)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412331575)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412331580)] = ResourceStringLoader.GetString(-1412329965);
            // Value id -1412331529 is shared by this statement and the next only. Whichever of the
            // two keys is resolved first creates the brush for both.
            Colors[ResourceStringLoader.GetString(-1412331522)] = ResourceStringLoader.GetString(-1412331529);
            Colors[ResourceStringLoader.GetString(-1412331545)] = ResourceStringLoader.GetString(-1412331529);
            Colors[ResourceStringLoader.GetString(-1412319617)] = ResourceStringLoader.GetString(-1412330181);
            Colors[ResourceStringLoader.GetString(-1412319676)] = ResourceStringLoader.GetString(-1412330181);
            Colors[ResourceStringLoader.GetString(-1412331631)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412331634)] = ResourceStringLoader.GetString(-1412329791);
            Colors[ResourceStringLoader.GetString(-1412331591)] = ResourceStringLoader.GetString(-1412329791);
            Colors[ResourceStringLoader.GetString(-1412331597)] = ResourceStringLoader.GetString(-1412329835);
            Colors[ResourceStringLoader.GetString(-1412331603)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412331609)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412331951)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412331957)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412331961)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412331919)] = ResourceStringLoader.GetString(-1412330737);
            Colors[ResourceStringLoader.GetString(-1412331925)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412331932)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412332002)] = ResourceStringLoader.GetString(-1412329822);
            Colors[ResourceStringLoader.GetString(-1412332023)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412332029)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412331970)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412331992)] = ResourceStringLoader.GetString(-1412331998);
            Colors[ResourceStringLoader.GetString(-1412331822)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412331828)] = ResourceStringLoader.GetString(-1412330181);
            // Value id -1412331835 is also stored for several later keys, so all of them share the
            // brush created on the first lookup of any one of them.
            Colors[ResourceStringLoader.GetString(-1412319353)] = ResourceStringLoader.GetString(-1412331835);
            Colors[ResourceStringLoader.GetString(-1412331787)] = ResourceStringLoader.GetString(-1412331835);
            Colors[ResourceStringLoader.GetString(-1412331808)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412331878)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412320087)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412319980)] = ResourceStringLoader.GetString(-1412331883);
            Colors[ResourceStringLoader.GetString(-1412320191)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412331899)] = ResourceStringLoader.GetString(-1412330338);
            Colors[ResourceStringLoader.GetString(-1412331855)] = ResourceStringLoader.GetString(-1412331859);
            Colors[ResourceStringLoader.GetString(-1412319311)] = ResourceStringLoader.GetString(-1412331835);
            Colors[ResourceStringLoader.GetString(-1412319951)] = ResourceStringLoader.GetString(-1412329996);
            Colors[ResourceStringLoader.GetString(-1412332195)] = ResourceStringLoader.GetString(-1412332201);
            Colors[ResourceStringLoader.GetString(-1412320933)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412332217)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412332175)] = ResourceStringLoader.GetString(-1412332181);
            Colors[ResourceStringLoader.GetString(-1412332261)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412332267)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412332274)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412332232)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412332238)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412332243)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412332249)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412332078)] = ResourceStringLoader.GetString(-1412332083);
            Colors[ResourceStringLoader.GetString(-1412332035)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412332041)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412332063)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412332132)] = ResourceStringLoader.GetString(-1412330436);
            Colors[ResourceStringLoader.GetString(-1412332138)] = ResourceStringLoader.GetString(-1412332181);
            Colors[ResourceStringLoader.GetString(-1412332160)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412332104)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412332110)] = ResourceStringLoader.GetString(-1412330330);
            Colors[ResourceStringLoader.GetString(-1412332116)] = ResourceStringLoader.GetString(-1412330330);
            Colors[ResourceStringLoader.GetString(-1412332121)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412320666)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412332464)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412332470)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412332476)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412332418)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412332437)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412332444)] = ResourceStringLoader.GetString(-1412329554);
            // Value id -1412332521 is used only here, so this entry has a color string not shared
            // by any other key unless another id resolves to the same text.
            Colors[ResourceStringLoader.GetString(-1412332515)] = ResourceStringLoader.GetString(-1412332521);
            Colors[ResourceStringLoader.GetString(-1412332537)] = ResourceStringLoader.GetString(-1412329910);
            Colors[ResourceStringLoader.GetString(-1412332495)] = ResourceStringLoader.GetString(-1412329822);
            Colors[ResourceStringLoader.GetString(-1412332501)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412332508)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412332323)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412332329)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412332350)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412320370)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412332293)] = ResourceStringLoader.GetString(-1412330246);
            Colors[ResourceStringLoader.GetString(-1412332300)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412332306)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412332313)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412332398)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412332404)] = ResourceStringLoader.GetString(-1412329996);
            Colors[ResourceStringLoader.GetString(-1412332410)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412332368)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412320690)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412332374)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412332380)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412332706)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412332728)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412332733)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412332675)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412332696)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412332702)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412332772)] = ResourceStringLoader.GetString(-1412330246);
            Colors[ResourceStringLoader.GetString(-1412332778)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412332800)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412332742)] = ResourceStringLoader.GetString(-1412332745);
            Colors[ResourceStringLoader.GetString(-1412332761)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412332591)] = ResourceStringLoader.GetString(-1412331512);
            Colors[ResourceStringLoader.GetString(-1412332597)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412332603)] = ResourceStringLoader.GetString(-1412330737);
            Colors[ResourceStringLoader.GetString(-1412320247)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412332545)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412332567)] = ResourceStringLoader.GetString(-1412329910);
            Colors[ResourceStringLoader.GetString(-1412332573)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412332643)] = ResourceStringLoader.GetString(-1412330246);
            Colors[ResourceStringLoader.GetString(-1412320299)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412332649)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412332671)] = ResourceStringLoader.GetString(-1412330796);
            Colors[ResourceStringLoader.GetString(-1412332612)] = ResourceStringLoader.GetString(-1412330246);
            Colors[ResourceStringLoader.GetString(-1412320631)] = ResourceStringLoader.GetString(-1412331431);
            Colors[ResourceStringLoader.GetString(-1412332618)] = ResourceStringLoader.GetString(-1412330246);
            Colors[ResourceStringLoader.GetString(-1412332640)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412332966)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412332972)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412332978)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412332936)] = ResourceStringLoader.GetString(-1412330246);
            Colors[ResourceStringLoader.GetString(-1412332940)] = ResourceStringLoader.GetString(-1412331482);
            Colors[ResourceStringLoader.GetString(-1412332958)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412333027)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412333045)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412333051)] = ResourceStringLoader.GetString(-1412329910);
            Colors[ResourceStringLoader.GetString(-1412332993)] = ResourceStringLoader.GetString(-1412331835);
            Colors[ResourceStringLoader.GetString(-1412333015)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412333021)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412332835)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412332841)] = ResourceStringLoader.GetString(-1412329554);
            // Value id -1412332805 is stored by this statement and the next only, giving two keys
            // that share one cached brush.
            Colors[ResourceStringLoader.GetString(-1412332864)] = ResourceStringLoader.GetString(-1412332805);
            Colors[ResourceStringLoader.GetString(-1412320826)] = ResourceStringLoader.GetString(-1412332805);
            Colors[ResourceStringLoader.GetString(-1412332821)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412332827)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412332897)] = ResourceStringLoader.GetString(-1412330338);
            Colors[ResourceStringLoader.GetString(-1412332920)] = ResourceStringLoader.GetString(-1412331226);
            Colors[ResourceStringLoader.GetString(-1412332924)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412319109)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412332867)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412332874)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412332896)] = ResourceStringLoader.GetString(-1412329965);
            // This statement and the five after it all store value id -1412329521. Those six keys
            // plus every earlier one using that id resolve to one color string and one cached
            // Brush.
            Colors[ResourceStringLoader.GetString(-1412333222)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412333227)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412333233)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412333190)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412333196)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412333201)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412333286)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412333291)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412333311)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412321185)] = ResourceStringLoader.GetString(-1412331431);
            Colors[ResourceStringLoader.GetString(-1412333254)] = ResourceStringLoader.GetString(-1412330997);
            Colors[ResourceStringLoader.GetString(-1412333260)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412333266)] = ResourceStringLoader.GetString(-1412330246);
            Colors[ResourceStringLoader.GetString(-1412333096)] = ResourceStringLoader.GetString(-1412332083);
            Colors[ResourceStringLoader.GetString(-1412320945)] = ResourceStringLoader.GetString(-1412331883);
            Colors[ResourceStringLoader.GetString(-1412333102)] = ResourceStringLoader.GetString(-1412331883);
            Colors[ResourceStringLoader.GetString(-1412333108)] = ResourceStringLoader.GetString(-1412329996);
            Colors[ResourceStringLoader.GetString(-1412333115)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412333058)] = ResourceStringLoader.GetString(-1412330330);
            Colors[ResourceStringLoader.GetString(-1412319735)] = ResourceStringLoader.GetString(-1412329582);
            Colors[ResourceStringLoader.GetString(-1412333080)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412321013)] = ResourceStringLoader.GetString(-1412330181);
            Colors[ResourceStringLoader.GetString(-1412333086)] = ResourceStringLoader.GetString(-1412330436);
            Colors[ResourceStringLoader.GetString(-1412333156)] = ResourceStringLoader.GetString(-1412329554);
            // Value id -1412333184 is used by this statement only, so the brush for this entry is
            // built the first time this key is looked up.
            Colors[ResourceStringLoader.GetString(-1412333162)] = ResourceStringLoader.GetString(-1412333184);
            Colors[ResourceStringLoader.GetString(-1412333136)] = ResourceStringLoader.GetString(-1412329822);
            Colors[ResourceStringLoader.GetString(-1412333141)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412333145)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412333488)] = ResourceStringLoader.GetString(-1412331651);
            Colors[ResourceStringLoader.GetString(-1412333494)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412333500)] = ResourceStringLoader.GetString(-1412330436);
            Colors[ResourceStringLoader.GetString(-1412333442)] = ResourceStringLoader.GetString(-1412333449);
            Colors[ResourceStringLoader.GetString(-1412333465)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412333551)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412333557)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412333563)] = ResourceStringLoader.GetString(-1412330436);
            Colors[ResourceStringLoader.GetString(-1412333505)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412333528)] = ResourceStringLoader.GetString(-1412330181);
            Colors[ResourceStringLoader.GetString(-1412333534)] = ResourceStringLoader.GetString(-1412329822);
            Colors[ResourceStringLoader.GetString(-1412333347)] = ResourceStringLoader.GetString(-1412333367);
            Colors[ResourceStringLoader.GetString(-1412333319)] = ResourceStringLoader.GetString(-1412329822);
            Colors[ResourceStringLoader.GetString(-1412333324)] = ResourceStringLoader.GetString(-1412329910);
            Colors[ResourceStringLoader.GetString(-1412333330)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412320845)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412333416)] = ResourceStringLoader.GetString(-1412329582);
            Colors[ResourceStringLoader.GetString(-1412333422)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412333440)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412333381)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412333386)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412333407)] = ResourceStringLoader.GetString(-1412329822);
            Colors[ResourceStringLoader.GetString(-1412325541)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412325547)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412325566)] = ResourceStringLoader.GetString(-1412329910);
            Colors[ResourceStringLoader.GetString(-1412320712)] = ResourceStringLoader.GetString(-1412330338);
            Colors[ResourceStringLoader.GetString(-1412325508)] = ResourceStringLoader.GetString(-1412330338);
            Colors[ResourceStringLoader.GetString(-1412325513)] = ResourceStringLoader.GetString(-1412330338);
            // Value id -1412325602 is unique to this statement.
            Colors[ResourceStringLoader.GetString(-1412325535)] = ResourceStringLoader.GetString(-1412325602);
            Colors[ResourceStringLoader.GetString(-1412320412)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412325618)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412319643)] = ResourceStringLoader.GetString(-1412331512);
            Colors[ResourceStringLoader.GetString(-1412325576)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412325582)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412319713)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412325588)] = ResourceStringLoader.GetString(-1412329749);
            Colors[ResourceStringLoader.GetString(-1412325594)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412325423)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412325429)] = ResourceStringLoader.GetString(-1412330164);
            // Value id -1412325389 appears on this statement and the next one only, so the two
            // keys share one brush.
            Colors[ResourceStringLoader.GetString(-1412325382)] = ResourceStringLoader.GetString(-1412325389);
            Colors[ResourceStringLoader.GetString(-1412325405)] = ResourceStringLoader.GetString(-1412325389);
            Colors[ResourceStringLoader.GetString(-1412325488)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412325494)] = ResourceStringLoader.GetString(-1412329582);
            Colors[ResourceStringLoader.GetString(-1412325500)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412325442)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412325463)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412325469)] = ResourceStringLoader.GetString(-1412329554);
            // Value id -1412325816 is used only by this statement, so no other entry shares its
            // brush unless another id yields the same text.
            Colors[ResourceStringLoader.GetString(-1412325795)] = ResourceStringLoader.GetString(-1412325816);
            Colors[ResourceStringLoader.GetString(-1412325768)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412325770)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412325792)] = ResourceStringLoader.GetString(-1412330997);
            Colors[ResourceStringLoader.GetString(-1412325863)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412320539)] = ResourceStringLoader.GetString(-1412331431);
            Colors[ResourceStringLoader.GetString(-1412325869)] = ResourceStringLoader.GetString(-1412329749);
            Colors[ResourceStringLoader.GetString(-1412325874)] = ResourceStringLoader.GetString(-1412330436);
            Colors[ResourceStringLoader.GetString(-1412325832)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412319915)] = ResourceStringLoader.GetString(-1412329822);
            Colors[ResourceStringLoader.GetString(-1412325838)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412325841)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412325671)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412325677)] = ResourceStringLoader.GetString(-1412329835);
            Colors[ResourceStringLoader.GetString(-1412325683)] = ResourceStringLoader.GetString(-1412329835);
            Colors[ResourceStringLoader.GetString(-1412325689)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412325647)] = ResourceStringLoader.GetString(-1412330338);
            Colors[ResourceStringLoader.GetString(-1412325653)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412325658)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412325744)] = ResourceStringLoader.GetString(-1412330330);
            Colors[ResourceStringLoader.GetString(-1412325750)] = ResourceStringLoader.GetString(-1412330164);
            // This statement and the four after it store value id -1412330338, so those five keys,
            // and the earlier ones using that id, share one cached brush.
            Colors[ResourceStringLoader.GetString(-1412325699)] = ResourceStringLoader.GetString(-1412330338);
            Colors[ResourceStringLoader.GetString(-1412325705)] = ResourceStringLoader.GetString(-1412330338);
            Colors[ResourceStringLoader.GetString(-1412325727)] = ResourceStringLoader.GetString(-1412330338);
            Colors[ResourceStringLoader.GetString(-1412326053)] = ResourceStringLoader.GetString(-1412330338);
            Colors[ResourceStringLoader.GetString(-1412326059)] = ResourceStringLoader.GetString(-1412330338);
            Colors[ResourceStringLoader.GetString(-1412326065)] = ResourceStringLoader.GetString(-1412330737);
            Colors[ResourceStringLoader.GetString(-1412326023)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412326029)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412326035)] = ResourceStringLoader.GetString(-1412330164);
            Colors[ResourceStringLoader.GetString(-1412326117)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412326122)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412326143)] = ResourceStringLoader.GetString(-1412329495);
            Colors[ResourceStringLoader.GetString(-1412326085)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412326091)] = ResourceStringLoader.GetString(-1412329521);
            Colors[ResourceStringLoader.GetString(-1412326097)] = ResourceStringLoader.GetString(-1412331431);
            Colors[ResourceStringLoader.GetString(-1412325926)] = ResourceStringLoader.GetString(-1412331431);
            Colors[ResourceStringLoader.GetString(-1412325930)] = ResourceStringLoader.GetString(-1412329996);
            Colors[ResourceStringLoader.GetString(-1412325952)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412325894)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412325899)] = ResourceStringLoader.GetString(-1412330466);
            Colors[ResourceStringLoader.GetString(-1412325905)] = ResourceStringLoader.GetString(-1412331512);
            // This statement and the six after it all store value id -1412330666, so seven
            // consecutive keys resolve to the same color string and share the first brush created
            // for it.
            Colors[ResourceStringLoader.GetString(-1412325991)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412319682)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412325997)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412319741)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412326002)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412325960)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412325965)] = ResourceStringLoader.GetString(-1412330666);
            Colors[ResourceStringLoader.GetString(-1412321095)] = ResourceStringLoader.GetString(-1412330737);
            Colors[ResourceStringLoader.GetString(-1412325970)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412326312)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412326318)] = ResourceStringLoader.GetString(-1412329965);
            Colors[ResourceStringLoader.GetString(-1412326324)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412326330)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412326288)] = ResourceStringLoader.GetString(-1412330330);
            Colors[ResourceStringLoader.GetString(-1412320123)] = ResourceStringLoader.GetString(-1412329582);
            Colors[ResourceStringLoader.GetString(-1412326293)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412326298)] = ResourceStringLoader.GetString(-1412329554);
            Colors[ResourceStringLoader.GetString(-1412326384)] = ResourceStringLoader.GetString(-1412329582);
            // Value id -1412326398 is used only here, and it is the last value id in the table
            // that no other statement shares.
            Colors[ResourceStringLoader.GetString(-1412326392)] = ResourceStringLoader.GetString(-1412326398);
            Colors[ResourceStringLoader.GetString(-1412319670)] = ResourceStringLoader.GetString(-1412329582);
            Colors[ResourceStringLoader.GetString(-1412326350)] = ResourceStringLoader.GetString(-1412329554);
            // After this entry is stored, the static constructor returns and the table is ready.
            // Nothing makes the dictionary read-only, so entries added or replaced later through
            // Colors affect later GetColor calls. Brushes already in CachedBrushes keep being
            // reused for any color name that stays the same.
            Colors[ResourceStringLoader.GetString(-1412320014)] = ResourceStringLoader.GetString(-1412329582);
        }
    }
}
