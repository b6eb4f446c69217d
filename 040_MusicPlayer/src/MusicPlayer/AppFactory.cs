/*
 * Decides whether the music player may open a file: download requests are refused, otherwise the
 * lowercased extension must appear in a case-insensitive set built from six decoded strings, the
 * same six resource IDs Helper checks.
 */
using DalmeLio.Apps;
using DalmeLio.Core.Models;
using System;
using System.Collections.Generic;

namespace MusicPlayer
{
	public class AppFactory : AppFactoryBase
	{
		private static readonly HashSet<string> SupportedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			ResourceStrings.DecodeString(-427412005),
			ResourceStrings.DecodeString(-427411986),
			ResourceStrings.DecodeString(-427411999),
			ResourceStrings.DecodeString(-427411980),
			ResourceStrings.DecodeString(-427412081),
			ResourceStrings.DecodeString(-427412094)
		};

		public AppFactory()
		{
		}
		public override bool CanOpen(FileEntryBase file, OpenType openType)
		{
			if (openType == OpenType.Download) return false;

			// A null file or null Extension makes ToLower throw, and any such exception means the
			// file cannot be opened rather than propagating.
			try
			{
				return SupportedExtensions.Contains(file.Extension.ToLower());
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
