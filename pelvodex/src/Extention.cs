using System;

namespace pelvodex.Extention
{
	public static class StringExtention
	{
		/// <summary>
		/// 末尾にディレクトリの区切り文字が無ければ「/」を付け加えます。空文字列はそのまま返します。
		/// </summary>
		public static string AddLastDirectorySeparator(this string path)
		{
			if (path.Length == 0 || path.EndsWith("/") || path.EndsWith("\\")) return path;
			return path + "/";
		}

		/// <summary>
		/// 末尾のディレクトリの区切り文字を取り除きます。
		/// </summary>
		public static string RemoveLastDirectorySeparator(this string path)
		{
			return path.TrimEnd('/', '\\');
		}
	}

	public static class UriExtention
	{
		/// <summary>
		/// otherがこのUriと同じか、その下にあるかどうか(大文字小文字は区別しない)
		/// </summary>
		public static bool IsEqualOrAncestor(this Uri uri, Uri other)
		{
			string self = Uri.UnescapeDataString(uri.AbsoluteUri).TrimEnd('/');
			string target = Uri.UnescapeDataString(other.AbsoluteUri).TrimEnd('/');
			return string.Equals(self, target, StringComparison.OrdinalIgnoreCase)
				|| target.StartsWith(self + "/", StringComparison.OrdinalIgnoreCase);
		}
	}
}
