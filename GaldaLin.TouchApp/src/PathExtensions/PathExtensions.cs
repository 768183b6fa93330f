/*
 * Builds relative paths between path strings split on a separator, and escapes file paths for use
 * in URLs. The static constructor detects the platform separator from Path.Combine and stores it
 * in DefaultPathSeparator. The overloads without a separator argument need that field set, and
 * forward to the overloads that take an explicit separator.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace GaldaLin.TouchApp.PathExtensions
{
	public static class PathExtensions
	{
		#pragma warning disable 414
		public static char? DefaultPathSeparator = null;
		#pragma warning restore 414

		static PathExtensions()
		{
			var testPath = Path.Combine("a", "b");

			var indexOfB = testPath.IndexOf("b");
			// In "a" + separator + "b" the character just before "b" is the separator; if Combine
			// inserted none, the field stays null.
			if (indexOfB > 0 && testPath[indexOfB - 1] != 'a')
				DefaultPathSeparator = testPath[indexOfB - 1];
		}

		public static string RelativeFilePathTo(this string fromPath, string toPath)
		{
			// The field is null when the static constructor detected no separator; callers must
			// then pass one explicitly.
			if (DefaultPathSeparator.HasValue == false)
				throw new InvalidOperationException("PathExtensions.DefaultPathSeparator has not been set, you must specify the separator");
			
			return RelativeFilePathTo(fromPath, toPath, DefaultPathSeparator.Value);
		}

		public static string RelativeFilePathTo(this string fromPath, string toPath, char PathSeparator)
		{
			if (fromPath == null)
				throw new ArgumentNullException("fromPath");
			
			if (toPath == null)
				throw new ArgumentNullException("toPath");

			string[] fromDirectories = fromPath.Split(PathSeparator);
			string[] toDirectories = toPath.Split(PathSeparator);

			int length = 0;
			// Counts the leading segments that are equal in both paths, stopping at the first
			// difference or when toPath runs out of segments.
			for (length = 0; length < fromDirectories.Length; length++)
			{
				if (length >= toDirectories.Length || toDirectories[length] != fromDirectories[length])
					break;
			}

			string appendMarker = ".." + PathSeparator;

			// The last from segment counts as a file name, so only its directories add levels.
			// Example: from "a/b/c.txt" to "a/d/e.txt" gives length 1 and 3 - 1 - 1 = 1 level up,
			// so the result is "../d/e.txt". Identical paths give -1, no markers and an empty
			// result.
			int numberOfLevelsUp = (fromDirectories.Length - 1) - length;

			toDirectories = toDirectories.Skip(length).ToArray();

			StringBuilder relativePath = new StringBuilder();

			for (int index = 0; index < numberOfLevelsUp; index++)
				relativePath.Append(appendMarker);

			relativePath.Append(String.Join(PathSeparator.ToString(), toDirectories));

			return relativePath.ToString();
		}



		public static string UrlEscapeFilePath(this string path)
		{
			if (DefaultPathSeparator.HasValue == false)
				throw new InvalidOperationException("PathExtensions.DefaultPathSeparator has not been set, you must specify the separator");
			
			return UrlEscapeFilePath(path, DefaultPathSeparator.Value);
		}

		/// <summary>
		/// Escapes each segment on its own and rejoins the segments with "/". This way the local
		/// separator becomes a URL separator and is itself never escaped. "#" and "?" are escaped
		/// too, so they stay part of the file name. Null, empty or whitespace input returns an
		/// empty string.
		/// </summary>
		public static string UrlEscapeFilePath(this string path, char PathSeparator)
		{
			if (String.IsNullOrWhiteSpace(path))
				return String.Empty;
			
			return String.Join("/", path.Split(PathSeparator)
				.Select(p => { return Uri.EscapeUriString(p).Replace("#", "%23").Replace("?", "%3F"); }));
		}
	}
}
