/*
 * The header at the start of a pack file: the file count, then the ignore list, each entry a
 * 4-byte UTF-8 byte length followed by the path.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace pelvodex.Packaging
{
	internal class TopHeader
	{
		public uint FileCount { get; private set; }

		List<string> ignorefiles = new List<string>();

		public TopHeader(BinaryReader reader)
		{
			FileCount = reader.ReadUInt32();
			uint ignoreCount = reader.ReadUInt32();
			for (uint i = 0; i < ignoreCount; i++)
			{
				ignorefiles.Add(Encoding.UTF8.GetString(reader.ReadBytes((int)reader.ReadUInt32())));
			}
		}

		/// <summary>
		/// Paths that roots after this pack must not serve. FileManager resolves each against the
		/// pack file's URI, so a relative one names a path beside the pack file.
		/// </summary>
		public IEnumerable<string> GetIgnorefiles()
		{
			return ignorefiles;
		}
	}
}
