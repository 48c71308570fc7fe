namespace pelvodex
{
    /// <summary>
    /// ストリームファイルを読み込むクラスです。
    /// </summary>
    public sealed class StreamFileAccess : BasicFileAccess
    {
        /// <summary>
        /// ファイルの現在の読込位置を取得、設定します。
        /// </summary>
        public int Position
        {
            get
            {
                return (int)BaseStream.Position;
            }
            set
            {
                BaseStream.Position = value;
            }
        }

        /// <summary>
        /// ストリームファイルへのアクセスを初期化します。
        /// </summary>
        /// <param name="path">ファイルのフルパス</param>
        public StreamFileAccess(string path) : base(path)
        {
        }

        /// <summary>
        /// ストリームファイルの読み込み位置を指定したオフセット分移動します。
        /// </summary>
        /// <param name="offset">移動するオフセット</param>
        public void Seek(int offset)
        {
            BaseStream.Seek(offset, System.IO.SeekOrigin.Begin);
        }

        /// <summary>
        /// 現在位置から指定したサイズ分の読み込みを行い、配列として返します。
        /// </summary>
        /// <param name="count">読み込むサイズ</param>
        /// <returns>読み込んだデータ</returns>
        public byte[] Read(int count)
        {
            byte[] result = new byte[System.Math.Max(count, 0)];
            // Reads until count bytes or the end; the array holds only the bytes read.
            int read = 0, size;
            while (read < result.Length && (size = BaseStream.Read(result, read, result.Length - read)) > 0) read += size;
            System.Array.Resize(ref result, read);
            return result;
        }
    }
}
