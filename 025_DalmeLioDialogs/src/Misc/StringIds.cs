// Entries of the hidden string table that the add-account pages name by number; like
// StringResolver, each is a placeholder made from its id (the same id gives the same string).
namespace DalmeLio.Dialogs.Misc
{
    internal static class StringIds
    {
        public static readonly string _682 = StringResolver.Lookup(682);
        public static readonly string _3651 = StringResolver.Lookup(3651);
        public static readonly string _18762 = StringResolver.Lookup(18762);
        public static readonly string _18779 = StringResolver.Lookup(18779);
        public static readonly string _18780 = StringResolver.Lookup(18780);
        public static readonly string _30298 = StringResolver.Lookup(30298);
        public static readonly string _32001 = StringResolver.Lookup(32001);
        public static readonly string _32004 = StringResolver.Lookup(32004);
        public static readonly string _32008 = StringResolver.Lookup(32008);
        public static readonly string _33265 = StringResolver.Lookup(33265);
        public static readonly string _33266 = StringResolver.Lookup(33266);
        public static readonly string _33268 = StringResolver.Lookup(33268);
    }
}
