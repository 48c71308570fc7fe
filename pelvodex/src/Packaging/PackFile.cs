/*
 * A pack file, the project's own layout, all integers 4-byte little-endian (BitConverter):
 *   TopHeader:       file count, ignore count, then each ignore path (byte length, UTF-8 bytes)
 *   InternalHeaders: one per file (name byte length, data size, data offset, UTF-8 name), as
 *                    InternalHeader reads them and ToByteArray writes them
 *   data:            each file's bytes at its header's Offset, counted from the start of the pack
 * Headers are plain. A root's key encodes the data of each file from its first byte (see
 * pelvodex.FileStream). Names are relative paths with '/' separators, kept lower-case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace pelvodex.Packaging
{
	internal class PackFile
	{
		/// <summary>
		/// The pack's file name, e.g. data.pack.
		/// </summary>
		public string Name { get; private set; }

		public TopHeader TopHeader { get; private set; }

		Dictionary<string, InternalHeader> headers = new Dictionary<string, InternalHeader>();

		public PackFile(Uri uri, string key)
		{
			string path = uri.LocalPath.TrimEnd('/', '\\');
			Name = Path.GetFileName(path);
			using (var reader = new BinaryReader(File.OpenRead(path)))
			{
				TopHeader = new TopHeader(reader);
				for (uint i = 0; i < TopHeader.FileCount; i++)
				{
					var header = new InternalHeader(reader);
					headers[header.FileName.ToLower()] = header;
				}
			}
		}

		// A relative path arrives URI-escaped from FileManager.
		static string Normalize(string relativePath)
		{
			return Uri.UnescapeDataString(relativePath).Replace('\\', '/').ToLower();
		}

		public bool HaveFile(string relativePath)
		{
			return headers.ContainsKey(Normalize(relativePath));
		}

		public InternalHeader InternalFileInfo(string relativePath)
		{
			return headers[Normalize(relativePath)];
		}

		/// <summary>
		/// Lists the files under relativeDir whose names match searchPattern (* and ?; empty matches
		/// every file), as paths relative to the pack.
		/// </summary>
		public IEnumerable<string> EnumerateFiles(string relativeDir, string searchPattern, SearchOption searchOption)
		{
			string dir = Normalize(relativeDir);
			var pattern = new Regex("^" + Regex.Escape(string.IsNullOrEmpty(searchPattern) ? "*" : searchPattern.ToLower())
				.Replace("\\*", ".*").Replace("\\?", ".") + "$");
			return headers.Keys.Where(name => name.StartsWith(dir)
				&& (searchOption == SearchOption.AllDirectories || !name.Substring(dir.Length).Contains('/'))
				&& pattern.IsMatch(name.Substring(name.LastIndexOf('/') + 1))).ToList();
		}
	}
}
