/*
 * Tests of FileManager's root list: plain folders, pack files with and without an XOR key, and a
 * mix of both. Files are read back through ReadAllBytes, OpenRead, ReadAllLines and
 * StreamFileAccess. WritePack builds the pack bytes by hand, so the tests depend only on the
 * layout it writes and on InternalHeader.ToByteArray. Each test sets its own roots over a new
 * temporary folder, because the root list is state shared by all FileManager calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using pelvodex;
using pelvodex.Packaging;
using Xunit;

public class FileTests
{
	/// <summary>
	/// Writes a pack: the top header, one InternalHeader per file, then the data, each file's
	/// bytes XORed with the key from its first byte.
	/// </summary>
	static string WritePack(string dir, string key, string[] ignores, params KeyValuePair<string, string>[] files)
	{
		// Top header: the file count and the ignore count as 4-byte uints, then each ignore path
		// as its UTF-8 byte length followed by its bytes.
		var top = new List<byte>();
		top.AddRange(BitConverter.GetBytes((uint)files.Length));
		top.AddRange(BitConverter.GetBytes((uint)ignores.Length));
		foreach (var ignore in ignores)
		{
			top.AddRange(BitConverter.GetBytes((uint)Encoding.UTF8.GetByteCount(ignore)));
			top.AddRange(Encoding.UTF8.GetBytes(ignore));
		}
		// Data starts after all headers, each counted as 12 bytes plus its lower-cased UTF-8 name;
		// with no ignores and one file named c.txt, data would begin at 8 + 12 + 5 = 25.
		uint offset = (uint)(top.Count + files.Sum(f => 12 + Encoding.UTF8.GetByteCount(f.Key.ToLower())));
		var data = new List<byte>();
		var keyBytes = Encoding.UTF8.GetBytes(key);
		foreach (var file in files)
		{
			var bytes = Encoding.UTF8.GetBytes(file.Value);
			// Each header gets the running offset of its file's data, so the files sit back to
			// back in header order.
			top.AddRange(new InternalHeader((uint)bytes.Length, offset + (uint)data.Count, file.Key).ToByteArray());
			// The key repeats over each file and restarts at that file's first byte, so with k3y
			// the fourth byte is XORed with k again; an empty key leaves the bytes as they are.
			data.AddRange(bytes.Select((b, i) => keyBytes.Length == 0 ? b : (byte)(b ^ keyBytes[i % keyBytes.Length])));
		}
		string path = Path.Combine(dir, "data.pack");
		File.WriteAllBytes(path, top.Concat(data).ToArray());
		return path;
	}

	static KeyValuePair<string, string> Entry(string name, string text)
	{
		return new KeyValuePair<string, string>(name, text);
	}

	static string Text(string path)
	{
		return Encoding.UTF8.GetString(FileManager.ReadAllBytes(path));
	}

	[Fact]
	public void DirectoryRootsAreSearchedInOrder()
	{
		string first = Engine.TempDir(), second = Engine.TempDir();
		File.WriteAllText(Path.Combine(first, "both.txt"), "one");
		File.WriteAllText(Path.Combine(second, "both.txt"), "two");
		Directory.CreateDirectory(Path.Combine(second, "sub"));
		File.WriteAllText(Path.Combine(second, "sub", "second.txt"), "2");
		Directory.CreateDirectory(Path.Combine(second, "loose.pack"));
		File.WriteAllText(Path.Combine(second, "loose.pack", "a.txt"), "loose");
		FileManager.SetRootDirectories(first, second);

		// A folder named like a pack but not a pack root is a plain folder.
		Assert.Equal("loose", Text("loose.pack/a.txt"));
		// A missing name inside that folder gives false rather than an error.
		Assert.False(FileManager.Exists("loose.pack/none.txt"));

		Assert.True(FileManager.Exists("sub/second.txt"));
		Assert.Equal("2", Text("sub/second.txt"));
		Assert.Equal(new[] { Path.Combine(second, "sub", "second.txt") }, FileManager.EnumerateFiles("sub"));
		// both.txt exists in both roots and the first root wins; an absolute path still reaches
		// the second root's copy.
		Assert.Equal("one", Text("both.txt"));
		Assert.Equal("two", Text(Path.Combine(second, "both.txt")));
		Assert.False(FileManager.Exists("none.txt"));
		Assert.False(FileManager.Exists(""));
		Assert.Throws<FileNotFoundException>(() => FileManager.ReadAllBytes("none.txt"));
		// Roots come back as URIs whose local paths end in a slash, in the order they were given.
		Assert.Equal(new[] { first + "/", second + "/" }, FileManager.RootDirectories.Select(d => new Uri(d).LocalPath));
	}

	[Fact]
	public void APackRootServesItsFilesWithOrWithoutAKey()
	{
		// The same expectations must hold with an empty key and with a real key.
		foreach (var key in new[] { "", "k3y" })
		{
			string dir = Engine.TempDir();
			string pack = WritePack(dir, key, new string[0], Entry("Dir/A File.txt", "packed text"), Entry("dir/sub/b.bin", "bee"), Entry("c.txt", "sea"));
			FileManager.SetRootDirectories(new PathAndKey(pack, key));

			// Lookups ignore case, so the entry Dir/A File.txt answers to any casing of its folder
			// and file name.
			Assert.True(FileManager.Exists("dir/a file.txt"));
			Assert.True(FileManager.Exists("DIR/A File.TXT"));
			Assert.False(FileManager.Exists("dir/none.txt"));
			Assert.Equal("packed text", Text("Dir/A File.txt"));
			using (var reader = new StreamReader(FileManager.OpenRead("c.txt")))
			{
				Assert.Equal("sea", reader.ReadToEnd());
			}
			// Pack paths are enumerated in lower case; without AllDirectories only direct children
			// of dir are listed, and an empty path lists the pack's top level.
			Assert.Equal(new[] { "dir/a file.txt" }, FileManager.EnumerateFiles("dir"));
			Assert.Equal(new[] { "dir/sub/b.bin" }, FileManager.EnumerateFiles("dir", "*.bin", SearchOption.AllDirectories));
			Assert.Equal(new[] { "c.txt" }, FileManager.EnumerateFiles(""));
		}
	}

	[Fact]
	public void APathInThePacksIgnoreListIsNotServedFromALaterRoot()
	{
		string dir = Engine.TempDir();
		File.WriteAllText(Path.Combine(dir, "shadow.txt"), "loose");
		File.WriteAllText(Path.Combine(dir, "plain.txt"), "loose");
		string pack = WritePack(dir, "", new[] { "shadow.txt" }, Entry("a.txt", "a"));
		// The pack comes first, and its ignore list hides shadow.txt in the folder root after it,
		// while plain.txt, which is not listed, is still found there.
		FileManager.SetRootDirectories(pack, dir);

		Assert.False(FileManager.Exists("shadow.txt"));
		Assert.Throws<FileNotFoundException>(() => FileManager.OpenRead("shadow.txt"));
		Assert.True(FileManager.Exists("plain.txt"));
		Assert.Equal("a", Text("a.txt"));
	}

	[Fact]
	public void AMissingPackRootThrows()
	{
		Assert.Throws<FileNotFoundException>(() => FileManager.SetRootDirectories(Path.Combine(Engine.TempDir(), "none.pack")));
		// The cast picks the IEnumerable overload, which rejects null with ArgumentNullException.
		Assert.Throws<ArgumentNullException>(() => FileManager.SetRootDirectories((IEnumerable<string>)null));
	}

	[Fact]
	public void ReadAllLinesPicksTheEncodingFromTheByteOrderMark()
	{
		string dir = Engine.TempDir();
		// UTF-8, UTF-16 little endian and UTF-16 big endian, each written with a byte order mark.
		var encodings = new Encoding[] { new UTF8Encoding(true), new UnicodeEncoding(false, true), new UnicodeEncoding(true, true) };
		for (int i = 0; i < encodings.Length; i++)
		{
			File.WriteAllText(Path.Combine(dir, i + ".txt"), "あい\r\nう", encodings[i]);
		}
		FileManager.SetRootDirectories(dir);

		for (int i = 0; i < encodings.Length; i++)
		{
			Assert.Equal(new[] { "あい", "う" }, FileManager.ReadAllLines(i + ".txt"));
			// ReadAllText rejoins the lines with Environment.NewLine instead of the file's CRLF.
			Assert.Equal("あい" + Environment.NewLine + "う", FileManager.ReadAllText(i + ".txt"));
		}
		Assert.Equal(new[] { "あい", "う" }, FileManager.ReadAllLines("0.txt", Encoding.UTF8));
		// An absolute folder path enumerates full paths, so only the file names are compared,
		// after sorting.
		Assert.Equal(new[] { "0.txt", "1.txt", "2.txt" }, FileManager.EnumerateFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
	}

	[Fact]
	public void StreamFileAccessSeeksAndReadsInsideAPack()
	{
		string dir = Engine.TempDir();
		// In Turkish, I lower-cases to a two-byte letter: the header after that name stays readable.
		var culture = Thread.CurrentThread.CurrentCulture;
		Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
		try
		{
			// Both writing and opening the pack run under tr-TR, and the finally block restores
			// the culture even if either step throws.
			string pack = WritePack(dir, "key", new string[0], Entry("FIRST.txt", "xx"), Entry("stream.txt", "0123456789"));
			FileManager.SetRootDirectories(new PathAndKey(pack, "key"));
		}
		finally
		{
			Thread.CurrentThread.CurrentCulture = culture;
		}

		using (var stream = new StreamFileAccess("stream.txt"))
		{
			// Seek(2) then Read(3) leaves Position at 5; reading 5 bytes from 8 in a 10-byte file
			// yields only the last two, and any zero padding is trimmed.
			stream.Seek(2);
			Assert.Equal("234", Encoding.UTF8.GetString(stream.Read(3)));
			Assert.Equal(5, stream.Position);
			stream.Position = 8;
			Assert.Equal("89", Encoding.UTF8.GetString(stream.Read(5)).TrimEnd('\0'));
			Assert.Equal("stream.txt", stream.ToString());
			Assert.True(stream.Enable);
		}
		// A missing name throws as soon as the stream is constructed.
		Assert.Throws<FileNotFoundException>(() => new StreamFileAccess("none.txt"));
	}
}
