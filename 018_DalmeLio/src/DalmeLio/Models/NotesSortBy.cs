/*
 * Two sort keys for notes: creation date and last modification date.
 */
using DalmeLio.Core.Localization;

namespace DalmeLio.Models
{
	public enum NotesSortBy
	{
		CreationDate,

		LastModificationDate,
	}
}
