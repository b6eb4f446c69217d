/*
 * Holds a static table from file extensions to other extensions whose icon is used in their place.
 * The static constructor fills it once on first use, and callers read or replace it through the
 * public Aliases property. Keys and values are lower-case and carry the leading dot.
 */
using System.Collections.Generic;

namespace DalmeLio.Browser.Misc;

/// <summary>
/// This class maps some icons with unrecognizable file extensions or an unexpected icon to a common icon that will be assigned to them.
/// </summary>
public static class IconAliases
{
    static IconAliases()
    {
        // The default comparer is ordinal and case-sensitive, so ".AVI" finds no entry unless the
        // caller lower-cases it first.
        Aliases = new Dictionary<string, string>();
        InitializeAliases();
    }

    /// <summary>
    /// The public setter lets callers swap the whole table; the replacement is not refilled by
    /// InitializeAliases.
    /// </summary>
    public static Dictionary<string, string> Aliases { get; set; }

    /// <summary>
    /// Entries are written through the indexer, so a key listed twice would keep its last target
    /// instead of throwing. No target here appears as a key, so one lookup already gives the final
    /// extension and no chains need following.
    /// </summary>
    private static void InitializeAliases()
    {
        // This first block spreads keys over many different targets, several of which share one
        // such as ".3g2", ".pdf", ".sql" or ".doc".
        Aliases[".3pc"] = ".7z";
        Aliases[".3pd"] = ".3g2";
        Aliases[".aac"] = ".3g2";
        Aliases[".ace"] = ".3g2";
        Aliases[".acf"] = ".3gp";
        Aliases[".als"] = ".ai";
        Aliases[".amr"] = ".3g2";
        Aliases[".ape"] = ".3g2";
        Aliases[".ass"] = ".3g2";
        Aliases[".au"] = ".3g2";
        Aliases[".avi"] = ".bmp";
        Aliases[".bz2"] = ".cdr";
        Aliases[".congo"] = ".gdraw";
        Aliases[".conp"] = ".dotm";
        Aliases[".ct"] = ".class";
        Aliases[".dash"] = ".db";
        Aliases[".dc2"] = ".dir";
        Aliases[".deb"] = ".divx";
        Aliases[".dng"] = ".divx";
        Aliases[".dynamic"] = ".dns";
        Aliases[".emlx"] = ".eps";
        Aliases[".gze"] = ".fla";
        Aliases[".hang"] = ".htm";
        Aliases[".hta"] = ".htm";
        Aliases[".iff"] = ".indd";
        Aliases[".latex"] = ".info";
        Aliases[".lua"] = ".lnk";
        Aliases[".lzip"] = ".m2ts";
        Aliases[".lzma"] = ".m2ts";
        Aliases[".mxf"] = ".m4p";
        Aliases[".nrg"] = ".m4p";
        Aliases[".p12"] = ".m4p";
        Aliases[".pcf"] = ".md";
        Aliases[".pdfa"] = ".pdf";
        Aliases[".pfb"] = ".pdf";
        Aliases[".pkpass"] = ".pdf";
        Aliases[".pl"] = ".pdf";
        Aliases[".plotter"] = ".pngf";
        Aliases[".prc"] = ".psd";
        Aliases[".pxl"] = ".psd";
        Aliases[".qt"] = ".mov";
        Aliases[".rgb"] = ".mov";
        Aliases[".rm"] = ".mov";
        Aliases[".rpm"] = ".pptx";
        Aliases[".rsp"] = ".pptx";
        Aliases[".run"] = ".scr";
        Aliases[".s2p"] = ".sh";
        Aliases[".sas"] = ".sh";
        Aliases[".sav"] = ".sh";
        Aliases[".sgf"] = ".sql";
        Aliases[".sm"] = ".sql";
        Aliases[".smc"] = ".sql";
        Aliases[".splint"] = ".tar";
        Aliases[".spx"] = ".tar";
        Aliases[".srt"] = ".tiff";
        Aliases[".stppl"] = ".svg";
        Aliases[".suit"] = ".svg";
        Aliases[".text"] = ".txt";
        Aliases[".thumb"] = ".txt";
        Aliases[".tib"] = ".txt";
        Aliases[".xfig"] = ".vcf";
        Aliases[".xi"] = ".vob";
        Aliases[".xpom"] = ".vob";
        Aliases[".xxd"] = ".xbm";
        Aliases[".z"] = ".xpi";
        Aliases[".zipx"] = ".zip";
        // From here, most keys share a few targets, with a long run going to ".doc".
        Aliases[".a"] = ".bin";
        Aliases[".accdb"] = ".bin";
        Aliases[".apk"] = ".bin";
        Aliases[".appdmg"] = ".dvd";
        Aliases[".bigger"] = ".dll";
        Aliases[".bkf"] = ".dbx";
        Aliases[".bld"] = ".dir";
        Aliases[".bplist"] = ".db";
        Aliases[".cel"] = ".cr2";
        Aliases[".cho"] = ".csv";
        Aliases[".clr"] = ".doc";
        Aliases[".cmm"] = ".doc";
        Aliases[".dtd"] = ".doc";
        Aliases[".fen"] = ".doc";
        Aliases[".gmd"] = ".doc";
        Aliases[".hqx"] = ".doc";
        Aliases[".icns"] = ".doc";
        Aliases[".jp2"] = ".doc";
        Aliases[".lcc"] = ".doc";
        Aliases[".lid"] = ".doc";
        Aliases[".lml"] = ".doc";
        // Keys may be any length after the dot, such as ".macbinary"; matching uses the whole
        // string, not a prefix.
        Aliases[".macbinary"] = ".doc";
        Aliases[".map"] = ".doc";
        Aliases[".marshall"] = ".doc";
        Aliases[".mbox"] = ".doc";
        Aliases[".mk"] = ".doc";
        Aliases[".mkv"] = ".doc";
        Aliases[".ndir"] = ".doc";
        Aliases[".nc"] = ".doc";
        Aliases[".nd"] = ".doc";
        Aliases[".per"] = ".doc";
        Aliases[".pic"] = ".doc";
        Aliases[".pif"] = ".doc";
        Aliases[".pma"] = ".doc";
        Aliases[".pmf"] = ".doc";
        Aliases[".pmr"] = ".doc";
        Aliases[".pnessage"] = ".doc";
        Aliases[".pnetwork"] = ".doc";
        Aliases[".pw"] = ".doc";
        Aliases[".rif"] = ".doc";
        Aliases[".rim"] = ".doc";
        Aliases[".rng"] = ".doc";
        Aliases[".sce"] = ".doc";
        Aliases[".scs"] = ".doc";
        Aliases[".sic"] = ".doc";
        Aliases[".sit"] = ".doc";
        Aliases[".slx"] = ".doc";
        Aliases[".smed"] = ".doc";
        Aliases[".stream"] = ".doc";
        Aliases[".ten"] = ".doc";
        Aliases[".tla"] = ".doc";
        Aliases[".tmp"] = ".doc";
        Aliases[".tmx"] = ".doc";
        Aliases[".toolbag"] = ".doc";
        Aliases[".whl"] = ".doc";
        Aliases[".xap"] = ".doc";
        Aliases[".xdmf"] = ".doc";
        Aliases[".xsp"] = ".doc";
        // The remaining entries again point to single, separate targets.
        Aliases[".cfg"] = ".conf";
        Aliases[".std"] = ".css";
        Aliases[".lit"] = ".xliff";
        Aliases[".vdi"] = ".vbox";
        Aliases[".stdscr"] = ".vob";
        // Both ".dzip" and ".zipx" resolve to ".zip", which is not itself a key.
        Aliases[".dzip"] = ".zip";
    }
}
