/*
 * Wraps a stream opened through FileManager for a given path, failing at construction when the
 * file cannot be read, and closes that stream at most once through the standard dispose pattern.
 * Enable reports whether disposal has happened yet.
 */
using System;

namespace pelvodex
{
    /// <summary>
    /// ファイルリソース読み込みの元になるクラス
    /// </summary>
    public class BasicFileAccess : IDisposable
    {
        string name;

        /// <summary>
        /// 読み込んだファイルの名前を取得します
        /// </summary>
        public string Name { get => name; protected set => name = value; }

        /// <summary>
        /// ファイルアクセスクラスが有効かどうか
        /// </summary>
        public bool Enable { get { return !disposed; } }

        /// <summary>
        /// FileStream
        /// </summary>
        protected System.IO.Stream BaseStream { get => baseStream; private set => baseStream = value; }
        bool disposed = false;
        System.IO.Stream baseStream;

        internal BasicFileAccess(string path)
        {
            this.Name = path;
            System.IO.Stream stream;

            // When TryRead reports false, the constructor throws FileNotFoundException, so a
            // constructed instance always holds the stream that TryRead handed back.
            if (!FileManager.TryRead(path, out stream))
                throw new System.IO.FileNotFoundException('"' + path + '"' + "のファイルが見つかりませんでした");

            this.BaseStream = stream;
        }

        /// <summary>
        /// 入力したパスを返します
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.Name;
        }

        ~BasicFileAccess()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated calls no-ops. The stream is disposed on both the
        /// finalizer and the explicit path, but the name and stream references are cleared only
        /// when disposing is true.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (baseStream != null)
                    baseStream.Dispose();

                if (disposing)
                {
                    this.Name = null;
                    this.BaseStream = null;
                }

                disposed = true;
            }
        }
    }
}
