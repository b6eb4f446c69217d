/*
 * Describes one storage item of an account and derives three MD5 ids from its full path: the item
 * id, the parent's id, and a global id that also mixes in the account id. Each id is cached
 * together with the inputs it was computed from. It is recomputed on the next read after FullName
 * or AccountId changes, so changing those properties needs no extra call. MIME type and extension
 * come from Name and are null for directories.
 */
using System;
using Newtonsoft.Json;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;

namespace DalmeLio.Core.Models
{
	public class FileEntryBase
	{
		public FileEntryBase()
		{
		}

		public FileEntryBase(int accountId)
		{
			AccountId = accountId;
		}

		/// <summary>
		/// The cached parent id and the FullName it was computed for; a mismatch on read forces
		/// recomputation.
		/// </summary>
		private string _parentItemId;
		private string _parentItemIdFor;

		public string ParentItemId
		{
			get
			{
				var fullName = FullName;
				if (_parentItemId == null || _parentItemIdFor != fullName)
				{
					_parentItemId = CommonHelper.CalculateMd5Hash(CommonHelper.GetParent(fullName));
					_parentItemIdFor = fullName;
				}
				return _parentItemId;
			}
		}

		private string _itemId;
		private string _itemIdFor;

		public string ItemId
		{
			get
			{
				var fullName = FullName;
				if (_itemId == null || _itemIdFor != fullName)
				{
					_itemId = CommonHelper.CalculateMd5Hash(fullName);
					_itemIdFor = fullName;
				}
				return _itemId;
			}
		}

		private string _globalId;
		private string _globalIdFor;
		private int _globalIdAccount;

		public string GlobalId
		{
			get
			{
				var fullName = FullName;
				if (_globalId == null || _globalIdFor != fullName || _globalIdAccount != AccountId)
				{
					// The account id is joined as text in front of the path before hashing. For
					// example, account 3 with FullName "x" hashes the string "3x".
					_globalId = CommonHelper.CalculateMd5Hash(AccountId + fullName);
					_globalIdFor = fullName;
					_globalIdAccount = AccountId;
				}
				return _globalId;
			}
		}

		public int AccountId { get; set; }

		public string ID { get; set; }
		public string Name { get; set; }

		public string FullName { get; set; }

		public long Size { get; set; }

		public DateTime? LastModification { get; set; }

		public DateTime? CreatedTime { get; set; }

		public bool IsDirectory { get; set; }

		public bool IsFavorited { get; set; }

        public StorageEntryType Type { get; set; }

        public string DownloadUrl { get; set; }
        public string ThumbnailUrl { get; set; }

        public string MimeType => IsDirectory ? null : MimeTypeMap.GetMimeType(CommonHelper.GetExtension(Name));

        public string Extension => IsDirectory ? null : CommonHelper.GetExtension(Name);

        /// <summary>
        /// Copies field values only, so references are shared. The cached ids come along with the
        /// keys they were computed for, so they stay valid in the copy.
        /// </summary>
        public FileEntryBase ShallowCopy() => (FileEntryBase) MemberwiseClone();

        public override string ToString()
        {
            return IsDirectory ? "Folder: " + Name : "File: " + Name;
        }
    }
}
