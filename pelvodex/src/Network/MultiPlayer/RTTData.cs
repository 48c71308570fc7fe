/*
 * A mutable record that pairs an ID with a flag for whether it has returned; both constructors
 * only assign these two properties.
 */
namespace pelvodex.Network.MultiPlayer
{
    /// <summary>
    /// Client/Sever間のRTT計算用のデータ構造体
    /// </summary>
    public class RTTData
    {
        /// <summary>
        /// ID
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// 戻ってきか
        /// </summary>
        public bool IsReturn { get; set; }

        /// <summary>
        /// 初期化/生成
        /// </summary>
        public RTTData()
        {
            // These are the values the properties would get by default, so an empty instance has
            // ID 0 and IsReturn false.
            ID = 0;
            IsReturn = false;
        }

        /// <summary>
        /// 初期化/生成
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="isReturn">戻ってきか</param>
        public RTTData(int id, bool isReturn)
        {
            ID = id;
            IsReturn = isReturn;
        }
    }
}
