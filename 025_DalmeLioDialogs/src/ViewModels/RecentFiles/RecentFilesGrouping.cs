/*
 * Groups recent files by their formatted date-added text and orders groups and entries newest
 * first by the raw DateAdded value.
 */
using System;

namespace DalmeLio.Dialogs.ViewModels.RecentFiles {
    public class RecentFilesGrouping : GroupingBase<RecentFilesItemViewModel> {

        protected override string GetGroupKey(RecentFilesItemViewModel item)
        {
            return item.DateAddedStr;
        }

        protected override DateTime GetSortDate(RecentFilesItemViewModel item)
        {
            return item.DateAdded;
        }

    }
}
