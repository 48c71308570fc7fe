/*
 * Resolves application file paths against an ordered list of search roots, each either a real
 * directory or a .pack archive, and serves existence checks, byte and text reads, streams and file
 * listings from whichever root answers first. The static constructor installs the entry assembly's
 * folder as the only root. SetRootDirectories replaces that list and reloads every pack root into
 * packFileContainer, keyed by its lowercased path. Each lookup walks candidate URIs in root order.
 * A candidate whose leftmost segment ending in .pack/ names a loaded pack is answered by that
 * PackFile; otherwise the real file system is checked. When a pack misses a lookup, the ignore
 * paths from its top header suppress later candidates under them.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Text;

using pelvodex.Packaging;
using pelvodex.Extention;
using pelvodex.net40Class;
namespace pelvodex {
    public static class FileManager {
        #region 内部構造体

        /// <summary>
        /// PackFileかパスとパックファイルのKeyを含めたクラス
        /// </summary>
        private class RootPath {
            public Uri URI { get; private set; }
            /// <summary>
            /// True when the path is not an existing directory and has the .pack extension;
            /// LoadPackFile then requires such a path to exist as a file.
            /// </summary>
            public bool IsPackFile { get; private set; }
            /// <summary>
            /// Key handed to each stream opened through a candidate built from this root; roots
            /// given as plain strings carry an empty key.
            /// </summary>
            public string Key { get; private set; }
            public RootPath(string path, bool isPacked, string key) {

                // The trailing separator lets the URI act as a directory base, so combining it
                // with img/a.png appends rather than replacing the last segment; a relative root
                // is combined with the entry assembly's file URI and so lands beside the assembly.
                path = path.AddLastDirectorySeparator();
                // ルートだったら
                if (Path.IsPathRooted(path))
                    URI = new Uri(path);
                else
                    URI = new Uri(currentEntryAssemblyUri, path);

                IsPackFile = isPacked;
                Key = key;
            }
            public RootPath(string path, bool isPacked) : this(path, isPacked, "") { }
        }
        /// <summary>
        /// Candidate URI paired with the Key of the root it came from; rooted lookups carry an
        /// empty key.
        /// </summary>
        private class UriAndKey{
            public Uri URI { get; private set; }
            public string Key { get; private set; }
            public UriAndKey(Uri uri, string key) {
                URI = uri;
                Key = key;
            }
            public UriAndKey(Uri uri) : this(uri, "") { }
        }

        #endregion
        #region 内部フィルード
        /// <summary>
        /// Holds a deferred Select, so every enumeration rebuilds the RootPath objects and re-runs
        /// IsPackFile against the disk, in the caller's order.
        /// </summary>
        private static IEnumerable<RootPath> rootDirectories;

        /// <summary>
        /// Must be set before any RootPath is built, because relative roots resolve against it.
        /// </summary>
        private static readonly Uri currentEntryAssemblyUri;

        /// <summary>
        /// Matches the leftmost path segment ending in .pack and followed by a slash; it is applied
        /// to unescaped AbsolutePath text, which uses forward slashes.
        /// </summary>
        private static readonly Regex packFileRegex;

        /// <summary>
        /// Loaded packs keyed by lowercased local path without a trailing separator, e.g.
        /// c:\game\data.pack; lookups lowercase their derived path the same way, so a request
        /// differing only in case still finds the pack.
        /// </summary>
        private static Dictionary<string, PackFile> packFileContainer = new Dictionary<string, PackFile>();
        #endregion
        #region プロパティ
        public static IEnumerable<string> RootDirectories { get { return rootDirectories.Select((RootPath dir) => dir.URI.OriginalString); } }

        #endregion
        static FileManager() {
            // Assigned before SetRootDirectories, because LoadPackFile enumerates the roots and
            // each RootPath reads this field.
            currentEntryAssemblyUri = new Uri(Assembly.GetEntryAssembly().Location);
            // The default root is the folder holding the entry assembly; being an existing
            // directory, it is never treated as a pack.
            SetRootDirectories(Path.GetDirectoryName(currentEntryAssemblyUri.LocalPath));

            // Assigned after the default roots load; LoadPackFile does not use the regex, so this
            // order works.
            packFileRegex = new Regex(@"[^/]+[.]pack/", RegexOptions.Compiled);
        }

        // 相対パスからUriへの変換処理
        // ルートディレクトリに設定されているディレクトリ順でチェックを行っていく
        private static IEnumerable<Uri> CreateUri(string path) {
            // アブソリュートパスだったらそのまま返していく
            if (Path.IsPathRooted(path)) {
                // A rooted path yields exactly one candidate and bypasses the roots.
                yield return new Uri(path);
                yield break;
            }
            // Candidates come in root order, so earlier roots win for callers that stop at the
            // first hit.
            foreach (var root in rootDirectories.Select(root => root.URI)) {
                yield return new Uri(root, path);
            }
            yield break;

        }
        /// <summary>
        /// 引数に指定したパスとサーチ用ディレクトリが含まれたUriを返す
        /// </summary>
        /// <param name="path">Uriに直すパス</param>
        /// <returns>Uriが含まれたUriAndKey</returns>
        private static IEnumerable<UriAndKey> CreateUriAndKey(string path) {
            // アブソリュートパスだったらそのまま返していく
            if (Path.IsPathRooted(path)) {
                // A rooted path gets a single candidate with an empty Key.
                yield return new UriAndKey(new Uri(path));
                yield break;
            }
            foreach (var root in rootDirectories) {
                // Each candidate keeps its root's Key, even when the file later turns out to sit
                // inside a pack.
                yield return new UriAndKey(new Uri(root.URI, path), root.Key);
            }
            yield break;

        }

        
        // ファイルがパックファイルかどうか
        // パスがディレクトリだったら、実ディレクトリと認識して
        // 拡張子がpackだったらパックファイルと認識します
        private static bool IsPackFile(string path) {
            // A directory named x.pack counts as a real directory; a missing path with the .pack
            // extension still counts as a pack, which LoadPackFile then rejects with
            // FileNotFoundException.
            return !Directory.Exists(path) && Path.GetExtension(path) == ".pack";
        }
        private static bool IsPackFile(Uri uri) {
            return IsPackFile(uri.LocalPath);
        }

        // パックファイルが入っているディレクトリの名前を取得する。
        // 例 => foo/bar/aaa.pack/item1.pack/dir/hoge.pack/foo.pack/
        //       ^ここを取得する
        private static string GetParentTopPackFile(Uri uri) {
            // Example: for /foo/bar/aaa.pack/item1.pack/x the match is aaa.pack/, because the
            // regex takes the leftmost .pack segment.
            var packFilePath = packFileRegex.Match(System.Uri.UnescapeDataString(uri.AbsolutePath)).Value;
            // Drops the trailing slash. With no match, Value is empty and Substring(0, -1) throws,
            // so callers test ConsistOfPackFile first.
            return packFilePath.Substring(0, packFilePath.Length-1);
        }

        // パックファイルが入っているディレクトリのパスを取得する
        // 例 => foo/bar/aaa.pack/item1.pack/dir/hoge.pach/foo.pack/xxx/yyy.siv
        //       ^ここまで取得します
        private static Uri GetParentTopPackFilePath(Uri uri) {
            // パックファイルの最親を取得
            string packParentDir = GetParentTopPackFile(uri);
            // Splits the local path at the first occurrence of the pack name and keeps what
            // precedes it. Example: C:\game\data.pack\img\a.png with name data.pack gives
            // C:\game\, so the result is the URI of C:\game\data.pack with no trailing separator.
            string[] splitedPath = uri.LocalPath.Split(new string[] { packParentDir }, StringSplitOptions.None);
            return new Uri(splitedPath[0] + packParentDir);
        }
        // パックファイルを含んでいるかどうか
        private static bool ConsistOfPackFile(Uri uri) {
            // Unescaping first lets sequences such as %20 be compared as the characters they
            // encode.
            return packFileRegex.IsMatch(System.Uri.UnescapeDataString(uri.AbsolutePath));
        }

        /// <summary>
        /// Rebuilds the container from scratch, so packs from an earlier root list are dropped; a
        /// pack listed twice, differing only in case or trailing separator, is loaded once.
        /// </summary>
        private static void LoadPackFile() {
            packFileContainer.Clear();
            foreach (var rootDirInfo in rootDirectories.Where(r => r.IsPackFile)) {
                // 最後のディレクトリセパレータを削除して保存
                var path = rootDirInfo.URI.LocalPath.ToLower().RemoveLastDirectorySeparator();
                // 登録していなかったら登録
                if (!packFileContainer.ContainsKey(path)) {
                    // 無かったらエラー
                    if (!File.Exists(path))
                        throw new FileNotFoundException("\"" + path + "\"" + "が見つかりませんでした");
                    // PackFile receives the URI with its trailing separator and the root's Key;
                    // for duplicates, the first root's key is kept.
                    packFileContainer.Add(path, new PackFile(rootDirInfo.URI, rootDirInfo.Key));
                }
            }
        }
        /// <summary>
        /// 検索用ディレクトリを設定する
        /// </summary>
        /// <param name="rootDirectories">追加したいディレクトリ群</param>
        public static void SetRootDirectories(params string[] rootDirectories) {
            SetRootDirectories(rootDirectories.AsEnumerable());
        }
        public static void SetRootDirectories(params PathAndKey[] rootDirectories) {
            SetRootDirectories(rootDirectories.AsEnumerable());
        }
        /// <summary>
        /// 検索用ディレクトリを設定する
        /// </summary>
        /// <param name="rootDirectories">追加したいディレクトリ群</param>
        public static void SetRootDirectories(IEnumerable<PathAndKey> rootDirectories) {
            // ディレクトリがnull出会ったらエラー
            if (rootDirectories == null) {
                throw new ArgumentNullException();
            }
            // Stores a deferred query over the caller's sequence. LoadPackFile enumerates it at
            // once, so a missing pack file is reported here, while later lookups read the caller's
            // sequence again.
            FileManager.rootDirectories = rootDirectories.Select(directory => new RootPath(directory.Path, IsPackFile(directory.Path), directory.Key));
            // パックファイルを読み込む
            LoadPackFile();
        }
        /// <summary>
        /// 検索用ディレクトリを設定する
        /// </summary>
        /// <param name="rootDirectories">追加したいディレクトリ群</param>
        public static void SetRootDirectories(IEnumerable<string> rootDirectories) {
            // ディレクトリがnull出会ったらエラー
            if(rootDirectories == null)
            {
                throw new ArgumentNullException();
            }
            // Roots given as plain strings carry an empty Key.
            FileManager.rootDirectories = rootDirectories.Select(directory => new RootPath(directory, IsPackFile(directory)));
            // パックファイルを読み込む
            LoadPackFile();
        }
        /// <summary>
        /// 指定したファイルまたはディレクトリが存在するかどうかを確認する
        /// </summary>
        /// <param name="path">二つのパスを結合したパス</param>
        /// <returns>結合したパスが存在するかどうか(存在するならtrue)</returns>
        public static bool Exists(string path) {
            // Null or empty paths are reported missing without touching the roots.
            if (string.IsNullOrEmpty(path))
                return false;
            // Grows each time a pack misses the lookup; later candidates equal to or below an
            // ignored URI are skipped.
            var ignores = new List<Uri>();
            foreach (var uriAndKey in CreateUriAndKey(path)) {
                // A candidate takes the pack branch only if its leftmost .pack segment names a
                // loaded pack; otherwise only File.Exists is tried, so a directory does not count.
                // The path relative to the pack's URI starts with the pack name, e.g.
                // data.pack/img/a.png, and cutting Name plus one separator leaves img/a.png for
                // HaveFile.
                if (ignores.TrueForAll(igUri => !igUri.IsEqualOrAncestor(uriAndKey.URI))) {
                    // PackFileの命名法則で、登録されたパックファイルだったら(でなければ実ディレクトリ)
                    if (ConsistOfPackFile(uriAndKey.URI) && packFileContainer.ContainsKey(GetParentTopPackFilePath(uriAndKey.URI).LocalPath.ToLower())) {
                        // パックファイルに入っているか調べる
                        var topPackFileUri = GetParentTopPackFilePath(uriAndKey.URI);
                        // 小文字にして保存
                        var topPackFilePath = topPackFileUri.LocalPath.ToLower();
                        // "最後までパックして扱うファイルからの相対パス/目的パス"
                        var relativePath = topPackFileUri.MakeRelativeUri(uriAndKey.URI).ToString();
                        // "目的パス"を出している
                        relativePath = relativePath.Substring(packFileContainer[topPackFilePath].Name.Length + 1);

                        // 確認
                        if (packFileContainer[topPackFilePath].HaveFile(relativePath))
                            return true;


                        // Ignore entries resolve against the pack's URI, which has no trailing
                        // separator, so they are relative to the folder holding the pack.
                        ignores.AddRange(packFileContainer[topPackFilePath].TopHeader.GetIgnorefiles().Select(igPath => new Uri(topPackFileUri, igPath)));
                    }
                    else if (File.Exists(uriAndKey.URI.LocalPath)) {
                        // The first real file found in root order ends the search.
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// 対象ファイルの全てのデータを返す
        /// </summary>
        /// <param name="path">対象となるファイル名</param>
        /// <returns>読み込まれた文字配列</returns>
        public static byte[] ReadAllBytes(string path) {
            Stream stream;
            byte[] result = null;
            if (TryRead(path, out stream) == false)
                throw new FileNotFoundException("\"" + path + "\"" + "のファイルが見つかりませんでした");
            // The buffer is sized from stream.Length cast to int and filled by a single Read call
            // before the stream is closed.
            result = new byte[stream.Length];
            stream.Read(result, 0, (int)stream.Length);
            stream.Close();
            return result;
        }

        public static string[] ReadAllLines(string path, Encoding encoding) {
            var lines = new List<string>();
            // StreamReader uses the given encoding but still honors a byte order mark; disposing
            // it closes the opened stream, and a final newline yields no empty last line.
            using (var sr = new StreamReader(OpenRead(path), encoding)) {
                string line;
                while ((line = sr.ReadLine()) != null) {
                    lines.Add(line);
                }
            }
            return lines.ToArray();
        }

        /// <summary>
        /// 指定したファイルを開いて、1 行ずつ読み込み、各行を文字列の配列に格納します。
        /// その後、ファイルを閉じます。
        /// 非公開メソッドのTryReadを使用しているため、非公開メソッドのTryReadが持つ
        /// アクセス注釈のReadのとフォルダ仕様は同様
        /// </summary>
        /// <param name="path">読み込む対象</param>
        /// <returns>1行ごとに分割して格納された配列</returns>
        public static string[] ReadAllLines(string path) {
            // Stays on the system default encoding unless one of the byte order marks below
            // matches; the three checks test mutually exclusive first bytes.
            var encode = Encoding.Default;
            var data = ReadAllBytes(path);
            // 先頭にバイトオーダーマークがあったらUTF8だと判定する
            if (data.Length > 2 && data[0] == 0xef && data[1] == 0xbb && data[2] == 0xbf) {
                encode = Encoding.UTF8;
            }
            // 先頭にバイトオーダーマークがあったらUnicodeだと判定する
            if (data.Length > 1 && data[0] == 0xff && data[1] == 0xfe) {
                encode = Encoding.Unicode;
            }
            // 先頭にバイトオーダーマークがあったらUnicodeBigEndianだと判定する
            if (data.Length > 1 && data[0] == 0xfe && data[1] == 0xff) {
                encode = Encoding.BigEndianUnicode;
            }
            // GetString keeps a decoded BOM as U+FEFF, so it is trimmed; every carriage return is
            // removed, so CRLF and LF files both split on \n alone.
            var text = encode.GetString(data).TrimStart('\uFEFF').Replace("\r", "");
            // Unlike the encoding overload, a final newline leaves an empty last element:
            // a\r\nb\r\n gives a, b and an empty string.
            return text.Split('\n');
        }

        /// <summary>
        /// 指定した文字コードでファイルを読み込み、すべての行を改行で結合した文字列を返します。
        /// </summary>
        /// <param name="path">読み込む対象のファイル</param>
        /// <param name="encoding">使用する文字コード</param>
        /// <returns>ファイルの内容</returns>
        public static string ReadAllText(string path, Encoding encoding){
            // Line breaks come out as Environment.NewLine whatever the file used.
            return string.Join(Environment.NewLine, ReadAllLines(path, encoding));
        }

        public static string ReadAllText(string path) {
            // A file ending in a newline gets a trailing Environment.NewLine here, because
            // ReadAllLines(path) leaves an empty last element.
            return string.Join(Environment.NewLine, ReadAllLines(path));
        }


        /// <summary>
        /// 指定したパスのファイルを読み取り用に開き、{0,...,100}の文字コードに基づいて
        /// バイトの文字コードが割り当てられたストリームを返す
        /// </summary>
        /// <param name="path">ファイル</param>
        /// <returns>{0,...,100}の文字列コードが含まれたストリーム</returns>
        public static Stream OpenRead(string path) {
            Stream stream;
            if (TryRead(path, out stream) == false)
                throw new FileNotFoundException("\"" + path + "\"" + "のファイルが見つかりませんでした");
            // The caller owns the returned stream and must close it.
            return stream;
        }

        /// <summary>
        /// 指定したパスのファイルを読み取り用に開き、{0,...,100}の文字コードに基づいて
        /// バイトの文字コードが割り当てられたストリームを返す
        /// </summary>
        /// <param name="path">ファイル</param>
        /// <param name="stream">{0,...,100}の文字列コードが含まれたストリーム</param>
        internal static bool TryRead(string path, out Stream stream) {
            // stream remains null on every false return.
            stream = null;
            if (string.IsNullOrEmpty(path))
                return false;
            var ignores = new List<Uri>();
            // Same candidate walk and ignore handling as Exists; the first hit opens a stream and
            // ends the search.
            foreach (var uriAndKey in CreateUriAndKey(path)) {
                if (ignores.TrueForAll(igUri => !igUri.IsEqualOrAncestor(uriAndKey.URI))) {
                    // PackFileの命名法則で、登録されたパックファイルだったら(でなければ実ディレクトリ)
                    if (ConsistOfPackFile(uriAndKey.URI) && packFileContainer.ContainsKey(GetParentTopPackFilePath(uriAndKey.URI).LocalPath.ToLower())) {
                        // パックファイルに入っているか調べる
                        var topPackFileUri = GetParentTopPackFilePath(uriAndKey.URI);
                        // 小文字にして保存
                        var topPackFilePath = topPackFileUri.LocalPath.ToLower();
                        // "最後までパックして扱うファイルからの相対パス/目的パス"
                        var relativePath = topPackFileUri.MakeRelativeUri(uriAndKey.URI).ToString();
                        // "目的パス"を出している
                        relativePath = relativePath.Substring(packFileContainer[topPackFilePath].Name.Length + 1);

                        // 確認
                        if (packFileContainer[topPackFilePath].HaveFile(relativePath)) {
                            // 保持している階層構造情報を得る
                            InternalHeader info = packFileContainer[topPackFilePath].InternalFileInfo(relativePath);
                            // 読み取って返す
                            stream = new FileStream(topPackFileUri, info.Offset, info.Size, uriAndKey.Key);
                            // The pack stream covers only the entry's Offset and Size inside the
                            // outer pack file and uses the Key of the root the candidate came
                            // from.
                            return true;
                        }

                        ignores.AddRange(packFileContainer[topPackFilePath].TopHeader.GetIgnorefiles().Select(igPath => new Uri(topPackFileUri, igPath)));
                    }
                    else {
                        if (File.Exists(uriAndKey.URI.LocalPath)) {
                            // Real files also open with the candidate root's Key.
                            stream = new FileStream(uriAndKey.URI, uriAndKey.Key);
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// 指定したパスのファイルを読み取り用に開き、{0,...,100}の文字コードに基づいて
        /// バイトの文字コードが割り当てられたストリームを返す
        /// 非公開メソッド
        /// </summary>
        /// <param name="path">ファイル</param>
        /// <returns>{0,...,100}の文字列コードが含まれたストリーム</returns>
        internal static Stream Read(string path) {
            Stream stream;
            if (TryRead(path, out stream) == false)
                throw new FileNotFoundException("\"" + path + "\"" + "のファイルが見つかりませんでした");
            // Behaves like OpenRead but is visible only inside the assembly.
            return stream;
        }
        /// <summary>
        /// 指定した path 内のファイル名 (サブディレクトリにあるファイルのパスを含む) を
        /// 遅延列挙型コレクションとして返します。
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static IEnumerable<string> EnumerateFiles(string path) {
            // An empty search pattern is forwarded unchanged.
            return EnumerateFiles(path, "");
        }
        /// <summary>
        /// 指定した path 内で、指定した検索パターンに一致するファイル名 
        /// (サブディレクトリにあるファイルのパスを含む) を遅延列挙型
        /// コレクションとして返します。
        /// </summary>
        /// <param name="path"></param>
        /// <param name="searchPattern"></param>
        /// <returns></returns>
        public static IEnumerable<string> EnumerateFiles(string path, string searchPattern) {
            return EnumerateFiles(path, searchPattern, SearchOption.TopDirectoryOnly);
        }
        /// <summary>
        /// 指定した path 内で、指定した検索パターンに一致するファイル名 
        /// (searchOption で指定したサブディレクトリにあるファイルのパスを含む)
        /// を遅延列挙型コレクションとして返します。
        /// </summary>
        /// <param name="path"></param>
        /// <param name="searchPattern"></param>
        /// <param name="searchOption"></param>
        /// <returns></returns>
        public static IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption) {
            // A null path throws ArgumentException, not ArgumentNullException; an empty path still
            // searches each root.
            if (path == null)
                throw new ArgumentException("path が null です");

            // Results from every root are concatenated without removing duplicates, and the whole
            // search finishes before the method returns.
            var result = new List<string>();
            // CreateUriAndKey and Where are deferred, so entries added while handling one root
            // already filter the candidates of later roots.
            var ignoreUri = new List<Uri>();
            // パックファイルの判定に「/」が必要なので加えておく。「//」になっても
            // CreateUriでURIにする過程で「/」に置き換わる
            foreach (var uriAndKey in CreateUriAndKey(path.AddLastDirectorySeparator()).Where(candidate =>
                ignoreUri.TrueForAll(igUri => !igUri.IsEqualOrAncestor(candidate.URI)))) {

                // Unlike Exists and TryRead, a path with a .pack segment never falls back to a
                // real directory; if its top pack is not loaded, that candidate adds nothing.
                // Example: data.pack/img/ relative to the pack's URI becomes img/ before the pack
                // is searched.
                if (ConsistOfPackFile(uriAndKey.URI)) {
                    // パックファイルの親となるディレクトリまでのURIを得る
                    var topPackFileUri = GetParentTopPackFilePath(uriAndKey.URI);
                    // 小文字にして保存
                    var topPackFilePath = topPackFileUri.LocalPath.ToLower();
                    // そこから最後のパックファイルまでのPATHを得る
                    if (packFileContainer.ContainsKey(topPackFilePath)) {
                        // "サブディレクトリの初め/~.pack/後ろ~の部分"
                        var relativePath = topPackFileUri.MakeRelativeUri(uriAndKey.URI).ToString();
                        // さらに無駄になったディレクトリを削除している
                        relativePath = relativePath.Substring(packFileContainer[topPackFilePath].Name.Length + 1);
                        // パックされた中から対応するファイルをサーチする
                        result.AddRange(packFileContainer[topPackFilePath].EnumerateFiles(relativePath, searchPattern, searchOption));
                        // 今回見つからなかったサーチ対象を無視リストに追加
                        ignoreUri.AddRange(packFileContainer[topPackFilePath].TopHeader.GetIgnorefiles().Select(igPath => new Uri(topPackFileUri, igPath)));
                    }
                }
                else {
                    // Real directories are listed with the same pattern and search option; roots
                    // lacking the directory are skipped.
                    if (Directory.Exists(uriAndKey.URI.LocalPath)) result.AddRange(DirectoryEx.EnumerateFiles(uriAndKey.URI.LocalPath, searchPattern, searchOption));
                }
            }
            return result;
        }

    }
}
