/*
 * Shared multiplayer types: buffer kinds, client connection states, and callback signatures for
 * connection events and initialization buffers.
 */
using System.Net.Sockets;

namespace pelvodex.Network.MultiPlayer
{
	/// <summary>
	/// バッファの種類。バッファの先頭4バイトに書かれます。
	/// </summary>
	public enum BufferType
	{
		/// <summary>
		/// Members take implicit values, Unknown 0 through ReturnRTT 4, and that integer is what
		/// goes at the head of a buffer, so reordering or inserting members changes the meaning of
		/// sent buffers.
		/// </summary>
		Unknown,
		InitializeClient,
		Data,
		SendRTT,
		ReturnRTT,
	}

	/// <summary>
	/// クライアントの接続状態
	/// </summary>
	public enum ClientState
	{
		Disconnect,
		Connecting,
		Connected,
	}

	/// <summary>
	/// サーバーから受け取った初期化用バッファを反映する
	/// </summary>
	public delegate void SetInitializeBuffer(byte[] buffer, Client client);

	public delegate void OnConnect(Client client);

	public delegate void OnDisconnect(Client client);

	public delegate void OnAddClient(int id);

	public delegate void OnRemoveClient(int id);

	/// <summary>
	/// 指定したIDのクライアントへ送る初期化用バッファを返す
	/// </summary>
	public delegate byte[] GetInitializeBuffer(int id);

	/// <summary>
	/// 接続してきたソケットを受け入れるならtrueを返す
	/// </summary>
	public delegate bool CanConnectEventHandler(Socket socket);
}
