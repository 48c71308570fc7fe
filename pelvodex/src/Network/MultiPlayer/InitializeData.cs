namespace pelvodex.Network.MultiPlayer
{
    /// <summary>
    /// ネットワーク初期化情報
    /// </summary>
    public class InitializeData
    {
        /// <summary>
        /// プレイヤーID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// フレーム
        /// </summary>
        public int Frame { get; set; }

        /// <summary>
        /// ディレイフレーム数
        /// </summary>
        public int Delay { get; set; }

        /// <summary>
        /// バッファ
        /// </summary>
        public byte[] Buffer { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public InitializeData() { }
    }
}
