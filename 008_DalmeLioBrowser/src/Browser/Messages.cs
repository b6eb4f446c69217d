// Stand-in for the browser's hidden string table (its data is not in the tree): returns a placeholder made from the name.
namespace DalmeLio.Browser.Browser
{
    internal static class Messages
    {
        public static string SortBy_Name_ToggleButton => "msg#" + nameof(SortBy_Name_ToggleButton);
        public static string SortBy_Type_ToggleButton => "msg#" + nameof(SortBy_Type_ToggleButton);
        public static string SortBy_Size_ToggleButton => "msg#" + nameof(SortBy_Size_ToggleButton);
        public static string SortBy_DateModified_ToggleButton => "msg#" + nameof(SortBy_DateModified_ToggleButton);
        public static string SortBy_DateCreated_ToggleButton => "msg#" + nameof(SortBy_DateCreated_ToggleButton);
        public static string Dialog_View_ShowHiddenFiles_ToggleButton => "msg#" + nameof(Dialog_View_ShowHiddenFiles_ToggleButton);
    }
}
