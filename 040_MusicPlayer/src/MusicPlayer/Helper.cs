/*
 * Checks an extension against six decoded strings after lowercasing it, returning false for null
 * or empty input.
 */
using System;
using System.Linq;

namespace MusicPlayer
{
	public static class Helper
	{
		public static bool IsExtensionSupported(string extension)
		{
			if (string.IsNullOrEmpty(extension))
				return false;

			// Adds the decoded prefix only when absent, so input with or without it matches;
			// StartsWith here is case- and culture-sensitive.
			extension = extension.StartsWith(ResourceStrings.DecodeString(-427412339)) ? extension.ToLower() : ResourceStrings.DecodeString(-427412339) + extension.ToLower();
			return new[] { ResourceStrings.DecodeString(-427411986), ResourceStrings.DecodeString(-427412005), ResourceStrings.DecodeString(-427411999), ResourceStrings.DecodeString(-427411980), ResourceStrings.DecodeString(-427412081), ResourceStrings.DecodeString(-427412094) }.Contains(extension);
		}
	}
}
