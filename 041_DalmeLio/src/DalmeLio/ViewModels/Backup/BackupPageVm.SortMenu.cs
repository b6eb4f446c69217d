/*
 * Builds the backup page's sort menu: four sort-field entries, a separator, then two direction
 * entries, each made by a helper from a sort value and two looked-up strings.
 */
using System.Collections.Generic;
using App.Views;
using DalmeLio.Models.Jobs;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.ViewModels.Backup
{
	public partial class BackupPageVm : DialogViewModel<BackupPageView>
	{
		/// <summary>
		/// An iterator, so entries are created only when the sequence is enumerated, and the yield
		/// order is the order the menu shows.
		/// </summary>
		private IEnumerable<object> GetSortItems()
		{
			yield return CreateSortByMenuItem(JobSortBy.Title, StringTable.Lookup(807472624), StringTable.Lookup(807472583));
			yield return CreateSortByMenuItem(JobSortBy.Source, StringTable.Lookup(807472602), StringTable.Lookup(807472182));
			yield return CreateSortByMenuItem(JobSortBy.Destination, StringTable.Lookup(807472137), StringTable.Lookup(807472182));
			yield return CreateSortByMenuItem(JobSortBy.Date, StringTable.Lookup(807472227), StringTable.Lookup(807472252));
			// Divides the sort-field group from the sort-direction group.
			yield return MenuItemFactory.CreateSeparator();
			yield return CreateSortDirectionMenuItem(JobSortDirection.Ascending, StringTable.Lookup(807472207), StringTable.Lookup(807472299));
			yield return CreateSortDirectionMenuItem(JobSortDirection.Descending, StringTable.Lookup(807472259), StringTable.Lookup(807472352));
		}
	}
}
