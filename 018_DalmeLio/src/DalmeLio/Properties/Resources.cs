// Stand-in for the program's hidden resource strings (Properties/Resources, not in the tree): each
// returns a placeholder made from its name.
namespace DalmeLio.Properties
{
    internal static class Resources
    {
        internal static string _1 => "res#_1";
        internal static string _2 => "res#_2";
        internal static string _3 => "res#_3";
        internal static string _4 => "res#_4";
        internal static string _5 => "res#_5";
        internal static string _6 => "res#_6";
        internal static string _7 => "res#_7";
        internal static string _7_0 => "res#_7_0";
        internal static string _9 => "res#_9";
    }
}
