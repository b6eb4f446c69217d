namespace DalmeLio.Dialogs.ViewModels
{
    // The advanced search dialog casts its combo box indexes straight to these, so the value
    // order follows the option lists in AdvancedSearchDialogViewModel.

    public enum KindFilter
    {
        All,
        FilesOnly,
        FoldersOnly
    }

    public enum SizeFilterMode
    {
        AnySize,
        LargerThan,
        SmallerThan
    }

    public enum SizeUnit
    {
        KB,
        MB,
        GB
    }

    public enum DateFilterMode
    {
        AnyDate,
        Today,
        LastWeek,
        LastMonth,
        ThisYear
    }
}
