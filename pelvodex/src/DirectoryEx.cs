using System.Collections.Generic;
using System.IO;

namespace pelvodex.net40Class
{
	public static class DirectoryEx
	{
		/// <summary>
		/// ディレクトリ内のファイルを列挙します。空のパターンは全てのファイルを表します。
		/// </summary>
		public static IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption)
		{
			return Directory.EnumerateFiles(path, string.IsNullOrEmpty(searchPattern) ? "*" : searchPattern, searchOption);
		}
	}
}
