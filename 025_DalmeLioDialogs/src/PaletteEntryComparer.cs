using System;
using System.Collections;
using DalmeLio.Dialogs.ViewModels;

/// <summary>
/// Orders palette entries by group, then by descending match score, then by
/// their base order, and finally by title (case-insensitive).
/// </summary>
sealed class PaletteEntryComparer : IComparer
{
	public int Compare(object x, object y)
	{
		var a = (PaletteEntry)x;
		var b = (PaletteEntry)y;

		// Group compares as its integer value, so enum declaration values set the group order.
		int byGroup = ((int)a.Group).CompareTo((int)b.Group);
		if (byGroup != 0)
			return byGroup;

		// Arguments swapped, so higher scores sort first.
		int byScore = b.Score.CompareTo(a.Score);
		if (byScore != 0)
			return byScore;

		int byOrder = a.BaseOrder.CompareTo(b.BaseOrder);
		if (byOrder != 0)
			return byOrder;

		// Title is the final tie-break; entries equal in all four keys compare as 0, so their
		// relative order depends on the sort used.
		return string.Compare(a.Title, b.Title, StringComparison.OrdinalIgnoreCase);
	}
}
