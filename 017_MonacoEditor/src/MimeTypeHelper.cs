/*
 * Decides whether content should be treated as text, using a mime type, a file extension, or both.
 * IsTextFile first tests the mime type against a prefix fetched from StringResources, then against
 * sixteen exact values fetched the same way, and returns true on the first hit. Only when the mime
 * type is null, empty or unmatched does it fall back to the extension. The extension is normalized
 * with a leading string and looked up in a case-insensitive set. That set is built once when the
 * type initializes and is only read afterwards, so within this code calls share no mutable state
 * and need no particular order.
 */
using System;
using System.Collections.Generic;

namespace MonacoEditor
{
    /// <summary>
    /// Static holder with no instance state, so every caller sees the same extension set and the
    /// same lookup rules. The only stored data is the set below, and nothing in this class changes
    /// it after initialization.
    /// </summary>
    public static class MimeTypeHelper
    {
        /// <summary>
        /// Extension lookup table, filled once during static initialization by fetching each entry
        /// from StringResources by its integer key. The OrdinalIgnoreCase comparer lets upper-case
        /// or mixed-case extensions find the same entry. Some keys occur more than once; the
        /// collection initializer calls HashSet.Add, which returns false for a repeat instead of
        /// throwing, so repeats collapse to one entry. Entries are only ever compared with keys
        /// that start with the leading string IsTextFile prepends. If any GetString call here
        /// throws, the static initializer fails, and every later use of MimeTypeHelper raises
        /// TypeInitializationException.
        /// </summary>
        private static readonly HashSet<string> TextExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            StringResources.GetString(-1645241573), StringResources.GetString(-1645241553), StringResources.GetString(-1645241566), StringResources.GetString(-1645241545),
            StringResources.GetString(-1645241398), StringResources.GetString(-1645241407), StringResources.GetString(-1645241387), StringResources.GetString(-1645241368),
            StringResources.GetString(-1645241345), StringResources.GetString(-1645241357), StringResources.GetString(-1645241465), StringResources.GetString(-1645241490),
            StringResources.GetString(-1645241445), StringResources.GetString(-1645241426), StringResources.GetString(-1645241436), StringResources.GetString(-1645241413),
            StringResources.GetString(-1645242289), StringResources.GetString(-1645242304), StringResources.GetString(-1645242283), StringResources.GetString(-1645242263),
            StringResources.GetString(-1645242244), StringResources.GetString(-1645242256), StringResources.GetString(-1645242359), StringResources.GetString(-1645242340),
            StringResources.GetString(-1645242349), StringResources.GetString(-1645242327), StringResources.GetString(-1645242308), StringResources.GetString(-1645242315),
            StringResources.GetString(-1645242168), StringResources.GetString(-1645242145), StringResources.GetString(-1645242155), StringResources.GetString(-1645242136),
            StringResources.GetString(-1645242114), StringResources.GetString(-1645242124), StringResources.GetString(-1645242230), StringResources.GetString(-1645242239),
            StringResources.GetString(-1645242220), StringResources.GetString(-1645242200), StringResources.GetString(-1645242180), StringResources.GetString(-1645242191),
            StringResources.GetString(-1645242041), StringResources.GetString(-1645242022), StringResources.GetString(-1645242004), StringResources.GetString(-1645241986),
            StringResources.GetString(-1645241996), StringResources.GetString(-1645242101), StringResources.GetString(-1645242082), StringResources.GetString(-1645242091),
            StringResources.GetString(-1645242074), StringResources.GetString(-1645242052), StringResources.GetString(-1645242064), StringResources.GetString(-1645241917),
            StringResources.GetString(-1645241898), StringResources.GetString(-1645241878), StringResources.GetString(-1645241858), StringResources.GetString(-1645241870),
            StringResources.GetString(-1645241977), StringResources.GetString(-1645241955), StringResources.GetString(-1645241965), StringResources.GetString(-1645241944),
            StringResources.GetString(-1645241921), StringResources.GetString(-1645241931), StringResources.GetString(-1645240760), StringResources.GetString(-1645240737),
            StringResources.GetString(-1645240747), StringResources.GetString(-1645240727), StringResources.GetString(-1645240710), StringResources.GetString(-1645240717),
            StringResources.GetString(-1645240823), StringResources.GetString(-1645240803), StringResources.GetString(-1645240816), StringResources.GetString(-1645240791),
            StringResources.GetString(-1645240770), StringResources.GetString(-1645240779), StringResources.GetString(-1645240632), StringResources.GetString(-1645240610),
            StringResources.GetString(-1645240619), StringResources.GetString(-1645240599), StringResources.GetString(-1645240580), StringResources.GetString(-1645240587),
            StringResources.GetString(-1645240693), StringResources.GetString(-1645240703), StringResources.GetString(-1645240684), StringResources.GetString(-1645240661),
            StringResources.GetString(-1645240641), StringResources.GetString(-1645240651), StringResources.GetString(-1645240504), StringResources.GetString(-1645240481),
            StringResources.GetString(-1645240491), StringResources.GetString(-1645240472), StringResources.GetString(-1645240450), StringResources.GetString(-1645240459),
            StringResources.GetString(-1645240568), StringResources.GetString(-1645240548), StringResources.GetString(-1645240560), StringResources.GetString(-1645240537),
            StringResources.GetString(-1645240515), StringResources.GetString(-1645240528), StringResources.GetString(-1645240377), StringResources.GetString(-1645240357),
            StringResources.GetString(-1645240338), StringResources.GetString(-1645240347), StringResources.GetString(-1645240326), StringResources.GetString(-1645240335),
            StringResources.GetString(-1645240444), StringResources.GetString(-1645240421), StringResources.GetString(-1645240402), StringResources.GetString(-1645240411),
            StringResources.GetString(-1645240389), StringResources.GetString(-1645241265), StringResources.GetString(-1645241278), StringResources.GetString(-1645241258),
            StringResources.GetString(-1645241235), StringResources.GetString(-1645241247), StringResources.GetString(-1645241228), StringResources.GetString(-1645241333),
            StringResources.GetString(-1645241313), StringResources.GetString(-1645241325), StringResources.GetString(-1645241306), StringResources.GetString(-1645241283),
            StringResources.GetString(-1645241296), StringResources.GetString(-1645241145), StringResources.GetString(-1645241845), StringResources.GetString(-1645241123),
            StringResources.GetString(-1645241106), StringResources.GetString(-1645241115), StringResources.GetString(-1645241095), StringResources.GetString(-1645241204),
            StringResources.GetString(-1645241216), StringResources.GetString(-1645241195), StringResources.GetString(-1645241175), StringResources.GetString(-1645241156),
            StringResources.GetString(-1645241167), StringResources.GetString(-1645241020), StringResources.GetString(-1645240997), StringResources.GetString(-1645240978),
            StringResources.GetString(-1645240990), StringResources.GetString(-1645240974), StringResources.GetString(-1645241079), StringResources.GetString(-1645241064),
            StringResources.GetString(-1645241044), StringResources.GetString(-1645241053), StringResources.GetString(-1645241035), StringResources.GetString(-1645240894),
            StringResources.GetString(-1645240874), StringResources.GetString(-1645240856), StringResources.GetString(-1645240833), StringResources.GetString(-1645240846),
            StringResources.GetString(-1645240960), StringResources.GetString(-1645240940), StringResources.GetString(-1645240917), StringResources.GetString(-1645240906),
            StringResources.GetString(-1645243829), StringResources.GetString(-1645243814), StringResources.GetString(-1645243797), StringResources.GetString(-1645243788),
            StringResources.GetString(-1645243902), StringResources.GetString(-1645243883), StringResources.GetString(-1645243871), StringResources.GetString(-1645243699),
            StringResources.GetString(-1645243683), StringResources.GetString(-1645243669), StringResources.GetString(-1645243654), StringResources.GetString(-1645243761),
            StringResources.GetString(-1645243775), StringResources.GetString(-1645243758), StringResources.GetString(-1645243742), StringResources.GetString(-1645243726),
            StringResources.GetString(-1645243580), StringResources.GetString(-1645243561), StringResources.GetString(-1645243542), StringResources.GetString(-1645243551),
            StringResources.GetString(-1645243532), StringResources.GetString(-1645243637), StringResources.GetString(-1645243618), StringResources.GetString(-1645243629),
            StringResources.GetString(-1645243612), StringResources.GetString(-1645243594), StringResources.GetString(-1645243444), StringResources.GetString(-1645243453),
            StringResources.GetString(-1645243434), StringResources.GetString(-1645243415), StringResources.GetString(-1645243396), StringResources.GetString(-1645243407),
            StringResources.GetString(-1645243519), StringResources.GetString(-1645243499), StringResources.GetString(-1645243479), StringResources.GetString(-1645243459),
            StringResources.GetString(-1645243472), StringResources.GetString(-1645244322), StringResources.GetString(-1645244306), StringResources.GetString(-1645244318),
            StringResources.GetString(-1645244297), StringResources.GetString(-1645244407), StringResources.GetString(-1645244385), StringResources.GetString(-1645244398),
            StringResources.GetString(-1645244375), StringResources.GetString(-1645244355), StringResources.GetString(-1645244367), StringResources.GetString(-1645244220),
            StringResources.GetString(-1645244200), StringResources.GetString(-1645244179), StringResources.GetString(-1645244161), StringResources.GetString(-1645244175),
            StringResources.GetString(-1645244284), StringResources.GetString(-1645244266), StringResources.GetString(-1645244245), StringResources.GetString(-1645244226),
            StringResources.GetString(-1645244238), StringResources.GetString(-1645244088), StringResources.GetString(-1645244065), StringResources.GetString(-1645244049),
            StringResources.GetString(-1645244059), StringResources.GetString(-1645244040), StringResources.GetString(-1645244147), StringResources.GetString(-1645244130),
            StringResources.GetString(-1645244139), StringResources.GetString(-1645244122), StringResources.GetString(-1645244099), StringResources.GetString(-1645244111),
            StringResources.GetString(-1645243964), StringResources.GetString(-1645243943), StringResources.GetString(-1645243924), StringResources.GetString(-1645243936),
            StringResources.GetString(-1645243918), StringResources.GetString(-1645244028), StringResources.GetString(-1645244010), StringResources.GetString(-1645243991),
            StringResources.GetString(-1645243973), StringResources.GetString(-1645242802), StringResources.GetString(-1645242811), StringResources.GetString(-1645242791),
            StringResources.GetString(-1645242776), StringResources.GetString(-1645242757), StringResources.GetString(-1645242868), StringResources.GetString(-1645242849),
            StringResources.GetString(-1645242863), StringResources.GetString(-1645242847), StringResources.GetString(-1645242827), StringResources.GetString(-1645242680),
            StringResources.GetString(-1645242660), StringResources.GetString(-1645242669), StringResources.GetString(-1645242650), StringResources.GetString(-1645242629),
            StringResources.GetString(-1645242740), StringResources.GetString(-1645242749), StringResources.GetString(-1645242729), StringResources.GetString(-1645242710),
            StringResources.GetString(-1645242719), StringResources.GetString(-1645242700), StringResources.GetString(-1645242554), StringResources.GetString(-1645242534),
            StringResources.GetString(-1645242517), StringResources.GetString(-1645242502), StringResources.GetString(-1645242616), StringResources.GetString(-1645242603),
            StringResources.GetString(-1645242592), StringResources.GetString(-1645242576), StringResources.GetString(-1645242401), StringResources.GetString(-1645242385),
            StringResources.GetString(-1645242370), StringResources.GetString(-1645242383), StringResources.GetString(-1645242493), StringResources.GetString(-1645242473),
            StringResources.GetString(-1645242462), StringResources.GetString(-1645242441), StringResources.GetString(-1645243317), StringResources.GetString(-1645243298),
            StringResources.GetString(-1645243310), StringResources.GetString(-1645243287), StringResources.GetString(-1645243268), StringResources.GetString(-1645243277),
            StringResources.GetString(-1645243386), StringResources.GetString(-1645243366), StringResources.GetString(-1645243347), StringResources.GetString(-1645243332),
            StringResources.GetString(-1645243185), StringResources.GetString(-1645243199), StringResources.GetString(-1645243182), StringResources.GetString(-1645243161),
            StringResources.GetString(-1645243141), StringResources.GetString(-1645243257), StringResources.GetString(-1645243243), StringResources.GetString(-1645243228),
            StringResources.GetString(-1645243211), StringResources.GetString(-1645243070), StringResources.GetString(-1645243054), StringResources.GetString(-1645243036),
            StringResources.GetString(-1645243024), StringResources.GetString(-1645243669), StringResources.GetString(-1645243106), StringResources.GetString(-1645243119),
            StringResources.GetString(-1645243101), StringResources.GetString(-1645243081), StringResources.GetString(-1645242937), StringResources.GetString(-1645242921),
            StringResources.GetString(-1645242903), StringResources.GetString(-1645242885), StringResources.GetString(-1645243000), StringResources.GetString(-1645242981),
            StringResources.GetString(-1645242969), StringResources.GetString(-1645242951), StringResources.GetString(-1645245875), StringResources.GetString(-1645245887),
            StringResources.GetString(-1645245865), StringResources.GetString(-1645245843), StringResources.GetString(-1645245826), StringResources.GetString(-1645245840),
            StringResources.GetString(-1645245947), StringResources.GetString(-1645245930), StringResources.GetString(-1645245907), StringResources.GetString(-1645242136),
            StringResources.GetString(-1645245917), StringResources.GetString(-1645241490), StringResources.GetString(-1645245898), StringResources.GetString(-1645245750),
            StringResources.GetString(-1645245730), StringResources.GetString(-1645245742), StringResources.GetString(-1645245724), StringResources.GetString(-1645245706),
            StringResources.GetString(-1645245811), StringResources.GetString(-1645245824), StringResources.GetString(-1645245801), StringResources.GetString(-1645245782),
            StringResources.GetString(-1645245791), StringResources.GetString(-1645245772), StringResources.GetString(-1645245621), StringResources.GetString(-1645245602),
            StringResources.GetString(-1645245611), StringResources.GetString(-1645245594), StringResources.GetString(-1645245574), StringResources.GetString(-1645245584),
            StringResources.GetString(-1645245668), StringResources.GetString(-1645245680), StringResources.GetString(-1645245662), StringResources.GetString(-1645245645),
            StringResources.GetString(-1645245495), StringResources.GetString(-1645245481), StringResources.GetString(-1645245467), StringResources.GetString(-1645245445),
            StringResources.GetString(-1645245553), StringResources.GetString(-1645245566), StringResources.GetString(-1645245543), StringResources.GetString(-1645245523),
            StringResources.GetString(-1645245536), StringResources.GetString(-1645245513), StringResources.GetString(-1645246390), StringResources.GetString(-1645246399),
            StringResources.GetString(-1645246383), StringResources.GetString(-1645246364), StringResources.GetString(-1645246341), StringResources.GetString(-1645246449),
            StringResources.GetString(-1645246461), StringResources.GetString(-1645246441), StringResources.GetString(-1645246423), StringResources.GetString(-1645246403),
            StringResources.GetString(-1645246415), StringResources.GetString(-1645246268), StringResources.GetString(-1645246248), StringResources.GetString(-1645246225),
            StringResources.GetString(-1645246237), StringResources.GetString(-1645246218), StringResources.GetString(-1645246326), StringResources.GetString(-1645246335),
            StringResources.GetString(-1645246316), StringResources.GetString(-1645246293), StringResources.GetString(-1645246274), StringResources.GetString(-1645246286),
            StringResources.GetString(-1645246136), StringResources.GetString(-1645246113), StringResources.GetString(-1645246123), StringResources.GetString(-1645246104),
            StringResources.GetString(-1645246081), StringResources.GetString(-1645246095), StringResources.GetString(-1645240580), StringResources.GetString(-1645246204),
            StringResources.GetString(-1645246184), StringResources.GetString(-1645246163), StringResources.GetString(-1645246176), StringResources.GetString(-1645246156),
            StringResources.GetString(-1645246008), StringResources.GetString(-1645245987), StringResources.GetString(-1645246000), StringResources.GetString(-1645245979),
            StringResources.GetString(-1645245962), StringResources.GetString(-1645246070), StringResources.GetString(-1645246049)
        };

        /// <summary>
        /// Returns true when either argument identifies text. The mime type is consulted first, and
        /// the extension only if the mime type gives no answer. Both arguments may be null or
        /// empty, and with both missing the result is false. A matching mime type returns true even
        /// when the extension is absent or unlisted. An unmatched mime type does not veto: a listed
        /// extension still yields true. So adding a mime value or an extension entry can only widen
        /// what counts as text, never narrow it.
        /// </summary>
        public static bool IsTextFile(string mimeType, string extension)
        {
            // The null half of this guard is what keeps StartsWith below from throwing
            // NullReferenceException. Both null and empty skip every mime check and go straight to
            // the extension test.
            if (!string.IsNullOrEmpty(mimeType))
            {
                // The prefix is fetched from StringResources on every call rather than cached, so
                // it is whatever GetString returns for this key at the moment of the call.
                var text = StringResources.GetString(-1645244592);

                // StartsWith with a single string argument uses the current culture and is
                // case-sensitive, so letter case must match exactly. Any mime type that begins
                // with the prefix counts as text, whatever follows it.
                if (mimeType.StartsWith(text))
                    return true;

                // Exact, case-sensitive ordinal comparisons against sixteen more resource values,
                // joined by short-circuit ||, so evaluation stops at the first equal value and the
                // remaining GetString calls are skipped. A mime type carrying extra characters,
                // such as trailing parameters, equals none of them and falls through to the
                // extension check.
                if (mimeType == StringResources.GetString(-1645246027) ||
                    mimeType == StringResources.GetString(-1645244836) ||
                    mimeType == StringResources.GetString(-1645244872) ||
                    mimeType == StringResources.GetString(-1645244735) ||
                    mimeType == StringResources.GetString(-1645244909) ||
                    mimeType == StringResources.GetString(-1645244776) ||
                    mimeType == StringResources.GetString(-1645244682) ||
                    mimeType == StringResources.GetString(-1645244791) ||
                    mimeType == StringResources.GetString(-1645244745) ||
                    mimeType == StringResources.GetString(-1645244757) ||
                    mimeType == StringResources.GetString(-1645241729) ||
                    mimeType == StringResources.GetString(-1645246064) ||
                    mimeType == StringResources.GetString(-1645244825) ||
                    mimeType == StringResources.GetString(-1645244815) ||
                    mimeType == StringResources.GetString(-1645244698) ||
                    mimeType == StringResources.GetString(-1645244605))
                    return true;
            }

            // Reached when the mime type was null, empty or unmatched. An empty extension is
            // treated like a missing one and ends in false below.
            if (!string.IsNullOrEmpty(extension))
            {
                // Normalizes the extension so the lookup key always begins with the leading string
                // the set entries are compared under. For an extension e that lacks it, the key
                // becomes that string followed by e; one that already starts with it is used as
                // is, so callers may pass either form. The test is a culture-aware, case-sensitive
                // StartsWith, and the string is fetched again for the prepend. Reassigning the
                // parameter changes only this local copy, not the caller's variable.
                if (!extension.StartsWith(StringResources.GetString(-1645244569)))
                    extension = StringResources.GetString(-1645244569) + extension;

                // Uses the set's OrdinalIgnoreCase comparer, so case differences in the extension
                // do not matter here, even though the mime comparisons above are case-sensitive.
                // The whole normalized string must equal an entry; nothing is split off, so a
                // compound extension is looked up as one value.
                return TextExtensions.Contains(extension);
            }

            // Reached only when the extension is null or empty and the mime type gave no match,
            // including the case where both arguments are missing.
            return false;
        }
    }
}
