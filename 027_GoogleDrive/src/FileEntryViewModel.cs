/*
 * View model for a Drive entry that picks folder icons by ID and blocks changes to special
 * folders. Delete, rename, link sharing, subfolder creation, transfers and uploads are blocked for
 * special folders and everything beneath them. Each capability keeps the base result and adds the
 * special-folder check.
 */
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using GalaSoft.MvvmLight;
using NeatView.Controls;
using System;
using System.Linq;

namespace GoogleDrive
{
	public class FileEntryViewModel : StorageContentItemViewModel
	{
		public FileEntryViewModel(FileEntryBase model)
			: base(model)
		{ }

		/// <summary>
		/// These are the IDs treated as special roots. Children are matched by FullName starting
		/// with one of them between backslashes.
		/// </summary>
		private static readonly string[] SpecialFolderNames =
		{
			"root",
			"appDataFolder",
			"photos",
			"applicationProperties",
		};

		public override FileEntryBase Model
		{
			get { return base.Model; }
			set
			{
				base.Model = value;
				// Thumbnail depends on the model, so bindings are told to refresh it when the
				// model is replaced.
				RaisePropertyChanged(() => Thumbnail);
			}
		}

		protected override object GetFolderIcon()
		{
			switch (ID)
			{
				case "root":
					return FlatIcon.Get(Symbols.Home);
				case "photos":
					return FlatIcon.Get(Symbols.CameraPic_1);
				default:
					return base.GetFolderIcon();
			}
		}

		public override bool CanBeDeleted
		{
			get { return base.CanBeDeleted && !IsSpecialFolderOrItsChild(); }
		}

		public override bool CanBeRenamed
		{
			get { return base.CanBeRenamed && !IsSpecialFolderOrItsChild(); }
		}

		public override bool CanBeSharedAsLink
		{
			get { return base.CanBeSharedAsLink && !IsSpecialFolderOrItsChild(); }
		}

		public override bool CanCreateSubFolder
		{
			get { return base.CanCreateSubFolder && !IsSpecialFolderOrItsChild(); }
		}

		public override bool CanTransferInto
		{
			get { return base.CanTransferInto && !IsSpecialFolderOrItsChild(); }
		}

		public override bool CanUploadFileInto
		{
			get { return base.CanUploadFileInto && !IsSpecialFolderOrItsChild(); }
		}

		private bool IsSpecialFolderOrItsChild()
		{
			// True for entries typed as special folders, or for paths like \photos\a.jpg. A null
			// FullName counts as not a child, and \root alone doesn't match the prefix test.
			return Model.Type == StorageEntryType.SpecialFolder ||
				   SpecialFolderNames.Any(c => FullName?.StartsWith($"\\{c}\\") ?? false);
		}
	}
}
