using System;

namespace pelvodex.Network.MultiPlayer
{
	/// <summary>
	/// データを表現する
	/// </summary>
	public class Data
	{
        int frame;
        byte[] buffer;

		/// <summary>
		/// フレーム数
		/// </summary>
        public int Frame
        {
            get { return frame; }
            set { frame = value; }
        }
        /// <summary>
        /// バッファ
        /// </summary>
        /// <remarks>8172以下であること</remarks>
        public byte[] Buffer
        {
            get { return buffer; }
            set { buffer = value; }
        }

        /// <summary>
        /// 初期化する
        /// </summary>
        public Data()
        {
            Frame = 0;
            Buffer = new byte[0];
        }
	}
}
