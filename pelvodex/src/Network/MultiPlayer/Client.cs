/*
 * Runs the client side of a lock-step session over TCP. Start resolves the host and begins an
 * asynchronous connect. OnConnectSocket then sends the version and password, expects a single int
 * reply of 1, and on success wraps the socket in an InternalClient and marks the state Connected.
 * The caller then invokes Update once per frame: the first call blocks until the initialization
 * message assigns ID and the starting frame, and every call sends the SetSentBuffer data and
 * blocks until the matching server packet is unpacked. One lock object serializes Update, Stop and
 * the connect callback.
 */
namespace pelvodex.Network.MultiPlayer
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Net.NetworkInformation;
	using System.Net.Sockets;

	/// <summary>
	/// 接続パターン
	/// </summary>
	public class Client
	{
		public SetInitializeBuffer	SetInitializeBuffer	{ get; set; }
		public bool					PrintsDebug			{ get; set; }
		public ClientState			State				{ get; protected set; }
		public OnConnect			OnConnect			{ get; set; }
		public OnDisconnect			OnDisconnect		{ get; set; }
		public OnAddClient			OnAddClient			{ get; set; }
		public OnRemoveClient		OnRemoveClient		{ get; set; }
		public object				UserData			{ get; set; }
		public int					VersionID			{ get; set; }
		public string				Password			{ get; set; }
		/// <summary>
		/// Stays -1 until Update receives the initialization message.
		/// </summary>
		public int					ID					{ get; private set; }

		Socket			socket			= null;			// -- サーバーとソケット通信
		string			ipaddressOrDNS	= string.Empty;	// -- IP指定かDNS問い合わせ
		IPAddress		ipaddress		= null;			// -- オブジェクト化したIPアドレス
		int				port			= 0;			// -- ポート
		object			lockObj			= new object();	// -- ロック制御オブジェクト
		IAsyncResult	connectResult	= null;			// -- Socket.BeginConnectの返り値
		InternalClient	client			= null;			// -- Clientごとにソケットを持つ

		// -- 送信データバッファ
		byte[]							sentBuffer			= null;
		/// <summary>
		/// Holds per-client data for the last completed frame, keyed by client id; being sorted, it
		/// enumerates in ascending id order.
		/// </summary>
		IDictionary<int, byte[]>		receivedBuffer		= new SortedDictionary<int,  byte[]>();
		byte[]							receivedServerBuffer = new byte[0];

		/// <summary>
		/// frame is the number tagged on the next packet sent, and delay is how many frames the
		/// server's replies lag behind it.
		/// </summary>
		int	frame		= 0;
		int	frameMax	= 0;
		int	delay		= 0;


		/// <summary>
		/// クライアントを生成する
		/// ポートと、ホスト名を指定する
		/// ホスト名がIPアドレスとして解釈しきれない場合はDNS解決を行う
		/// </summary>
		/// <param name="ipaddress_or_dns"></param>
		/// <param name="port"></param>
		public Client( string ipaddress_or_dns, int port )
		{
			this.ipaddressOrDNS		= ipaddress_or_dns;
			this.port				= port;
			this.ID					= -1;
			this.PrintsDebug		= false;
			this.State				= ClientState.Disconnect;
			this.Password			= string.Empty;
		}
		
		/// <summary>
		/// DNSから処理してIPアドレスに対して接続を行う
		/// </summary>
		/// <returns></returns>
		public bool Start()
		{
			if( this.ipaddressOrDNS != "" )
			{
				try
				{
					// Only an IPv4 literal is used directly; any other literal goes to DNS, since
					// the socket is created for InterNetwork only.
					bool isIPv4 = false;
					IPAddress preIP = null;
					if( IPAddress.TryParse( this.ipaddressOrDNS, out preIP ) )
					{
						if( preIP.AddressFamily == AddressFamily.InterNetwork )
						{
							this.ipaddress = preIP;
							isIPv4 = true;
						}
					}

					if( isIPv4 == false )
					{
						IPHostEntry hostEntry = Dns.GetHostEntry( this.ipaddressOrDNS );
						if( !hostEntry.AddressList.Any( addr => addr.AddressFamily == AddressFamily.InterNetwork ) )
						{
							return false;
						}
						// The loop keeps overwriting, so the last IPv4 address in the list is
						// used.
						foreach( IPAddress addr in hostEntry.AddressList )
						{
							if( addr.AddressFamily == AddressFamily.InterNetwork )
							{
								this.ipaddress = addr;
							}
						}
					}
				}
				catch
				{
					this.WriteLine( "P2P Client : Invalid IPAddress or DNS : " + this.ipaddressOrDNS + ".");
					return false;
				}
			}
			else
			{
				this.WriteLine( "P2P Client : Notfound IPAddress or DNS." );
				return false;
			}

			// State stays Connecting until the OnConnectSocket callback sets it to Connected or
			// Disconnect.
			this.State = ClientState.Connecting;
			this.StartConnect();
			return true;
		}


		/// <summary>
		/// 定期実行関数
		/// 
		/// クライアントとして接続完了処理も行う
		/// ID確認
		/// </summary>
		/// <returns></returns>
		public bool Update()
		{
			// 非接続中ならなにもしない
			if( this.State != ClientState.Connected )
			{
				return false;
			}

			lock( this.lockObj )
			{
				// Polls the receive queue every millisecond and returns the first message, or null
				// once the connection drops.
				System.Func<BufferObject> waitForBuffer = new System.Func<BufferObject>( () =>
				{
					BufferObject buffer = null;
					while( this.client.IsConnected == true )
					{
						System.Threading.Thread.Sleep( 1 );
						if( this.client.GetReceivedQueueCount() > 0 )
						{
							buffer = this.client.PopReceivedQueue();
							return buffer;
						}
					}

					return buffer;
				} );


				// ID通知待ち
				// シリアライズされてますよ
				// Initializeの情報が来たらセットする
				if( this.ID < 0 && this.client != null )
				{
					BufferObject initializeBuffer = waitForBuffer();

					if( initializeBuffer == null )
					{
						this.PrivateStop();
						return false;
					}

					object					initializeObj	= BufferController.ResumeData( initializeBuffer );
					InitializeData			initialize		= null;
					if( initializeObj is InitializeData == false )
					{
						this.PrivateStop();
						return false;
					}

					initializeBuffer.Discard();

					initialize = initializeObj as InitializeData;
					this.ID = initialize.ID;
					this.client.SetID( initialize.ID );
					this.client.Name = this.ID.ToString() + " in Client";
					// Example: with Frame 100 and Delay 3, frame becomes 103, so the first packet
					// sent is tagged 103 and its reply must be for frame 100.
					this.frame = initialize.Frame + initialize.Delay; // ここのフレームからだけど過去のデータは受けとれない
					this.delay = initialize.Delay;

					// 外部セット関数あり
					if( this.SetInitializeBuffer != null )
					{
						// This runs before OnConnect, so the connect handler sees what it applied.
						this.SetInitializeBuffer( initialize.Buffer, this );
					}

					if( this.OnConnect != null )
					{
						this.OnConnect( this );
					}
				}


				// -- 接続が切れたら終る
				if( this.client != null && this.client.IsConnected == false )
				{
					this.PrivateStop();
				}

				// -- 通内接続
				if( this.client == null || this.client.IsConnected == false )
				{
					return false;
				}

				//----------------------
				// 送信処理
				if( this.sentBuffer == null )
				{
					// nullの場合は空のバッファを送る
					this.sentBuffer = new byte[0];
				}

				// Serializeなデータ作り
				Data	pack	= new Data();
				pack.Frame		= this.frame;
				pack.Buffer		= this.sentBuffer;

				BufferObject data = BufferController.CreateData( pack );
				this.client.Send( data );
				// Clearing it makes each SetSentBuffer call cover one frame; a frame with no call
				// sends an empty buffer.
				this.sentBuffer = null;
				// 送信完了
				// ここまで送信
				if( this.client.IsConnected == false )
				{
					return false;
				}


				//----------------------
				// 受信処理

				// データが受け取れるまで処理しない
				while( this.client.GetReceivedQueueCount() == 0 )
				{
					System.Threading.Thread.Sleep( 1 );

					if( this.client.IsConnected == false )
					{
						return false;
					}
				}

				// データ取得
				BufferObject recv = this.client.PopReceivedQueue();
				Data	receivedPack = BufferController.ResumeData( recv ) as Data;
				recv.Discard();

				// データ展開
				// バッファの受取データはフレーム管理をまかせる
				this.receivedBuffer.Clear();


				// エラー
				if( receivedPack.Frame != this.frame - this.delay )
				{
					throw new System.Exception( "サーバーとのフレームずれエラー" );
				}


				// Payload layout, with each int in BitConverter's machine byte order: add count
				// and ids; remove count and ids; per-client count, then for each client an id, a
				// byte length and the bytes; and last the server's length and bytes.
				int	offset = 0;

				int	addClientCount = System.BitConverter.ToInt32( receivedPack.Buffer, offset );
				offset += 4;
				for( int i = 0; i < addClientCount; ++i )
				{
					int id = System.BitConverter.ToInt32( receivedPack.Buffer, offset );
					offset += 4;

					if( this.OnAddClient != null )
					{
						this.OnAddClient( id );
					}
				}

				int	removeClientCount = System.BitConverter.ToInt32( receivedPack.Buffer, offset );
				offset += 4;
				for( int i = 0; i < removeClientCount; ++i )
				{
					int id = System.BitConverter.ToInt32( receivedPack.Buffer, offset );
					offset += 4;

					if( this.OnRemoveClient != null )
					{
						this.OnRemoveClient( id );
					}
				}

				int	receivedClientCount = System.BitConverter.ToInt32( receivedPack.Buffer, offset );
				offset += 4;
				for( int i = 0; i < receivedClientCount; ++i )
				{
					// ぶんまわし
					int id = System.BitConverter.ToInt32( receivedPack.Buffer, offset );
					offset += 4;

					int buffersize = System.BitConverter.ToInt32( receivedPack.Buffer, offset );
					offset += 4;

					// Rejects a negative size or one that runs past the end of the payload before
					// copying.
					if( buffersize < 0 || buffersize > receivedPack.Buffer.Length - offset )
					{
						throw new System.Exception( "サーバーからの受信データサイズエラー" );
					}

					byte[] buffer = new byte[buffersize];
					System.Array.Copy( receivedPack.Buffer, offset, buffer, 0, buffersize );
					offset += buffersize;

					// Add throws on an id that appears twice in one packet.
					this.receivedBuffer.Add( id, buffer );
				}

				int receivedHostBufferSize = System.BitConverter.ToInt32( receivedPack.Buffer, offset );
				offset += 4;

				if( receivedHostBufferSize < 0 || receivedHostBufferSize > receivedPack.Buffer.Length - offset )
				{
					throw new System.Exception( "サーバーからの受信データサイズエラー" );
				}

				// ホスト
				// 受け取り専用
				this.receivedServerBuffer	= new byte[receivedHostBufferSize];
				System.Array.Copy( receivedPack.Buffer, offset, this.receivedServerBuffer, 0, receivedHostBufferSize );
				offset += receivedHostBufferSize;
				

				// Advances only after a packet has been sent and its reply fully unpacked.
				this.frame++;
			}

			return true;
		}


		/// <summary>
		/// 停止
		/// 
		/// </summary>
		public void Stop()
		{
			lock( this.lockObj )
			{
				this.PrivateStop();
			}
		}

		/// <summary>
		/// Update calls this directly because it already holds lockObj; outside callers go through
		/// Stop.
		/// </summary>
		private void PrivateStop()
		{
			if( this.State == ClientState.Connecting )
			{
				// -- 別途中断スレッドを走らせる
				if( this.socket != null )
				{
					Socket			connectingSocket	= this.socket;
					IAsyncResult	pendingResult		= this.connectResult;
					System.Threading.Thread th = new System.Threading.Thread(
						new System.Threading.ThreadStart( 
							() =>
							{
								try
								{
									connectingSocket.EndConnect( pendingResult );
								}
								catch( SocketException )
								{
								}
								catch( ObjectDisposedException )
								{
								}
								connectingSocket.Close();
							} ) );
					th.Start();

					this.socket			= null;
					this.connectResult	= null;


					// -- たまにNullエラーで落ちるので待つ
					System.Threading.Thread.Sleep( 16 );
				}
			}


			if( this.client != null )
			{
				this.client.Stop();
				this.client = null;
				this.State = ClientState.Disconnect;

				// OnDisconnect fires only for a client that received its ID.
				if( this.ID >= 0 )
				{
					// 接続後のみ反応
					if( this.OnDisconnect != null )
					{
						this.OnDisconnect( this );  
					}
				}
			}

			// Prints even when PrintsDebug is false.
			System.Console.WriteLine( this.ToString() + "Stop" );
		}

		public void SetSentBuffer( byte[] buf )
		{
			this.sentBuffer = buf;
		}

		/// <summary>
		/// Returns the live dictionary, which the next Update clears and refills, so callers must
		/// copy any entry they keep.
		/// </summary>
		public IDictionary<int, byte[]> GetReceivedBuffer()
		{
			return this.receivedBuffer;
		}

		/// <summary>
		/// Empty until the first frame completes, then replaced by a new array each frame.
		/// </summary>
		public byte[] GetReceivedServerBuffer()
		{
			return this.receivedServerBuffer;
		}

		private void ReceiveBuffer()
		{}

		private void StartConnect()
		{
			lock( this.lockObj )
			{
				this.socket = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
				this.WriteLine("Client : id = {0}: Socket Create.", this.ID );
				// -- 接続スレッド完了
				IPEndPoint ipEndPoint = new IPEndPoint( this.ipaddress, this.port );
				this.connectResult = this.socket.BeginConnect( ipEndPoint, new System.AsyncCallback( this.OnConnectSocket ), null );
				this.WriteLine( "Client : id = {0} : Socket BeginConnect IPAddress = {1} Port = {2}", this.ID, this.ipaddress, this.port );
			}
		}

		// -- バージョンチェック上通過したら完全に接続
		private void OnConnectSocket( System.IAsyncResult ar )
		{
			lock( this.lockObj )
			{
				try
				{
					this.connectResult = null; //( EndConnect してたら初期化)
					
					this.socket.EndConnect( ar );
					// Five-second timeouts bound the handshake; once it passes they go back to 0,
					// meaning no timeout.
					this.socket.SendTimeout		= 5000;
					this.socket.ReceiveTimeout	= 5000;
					
					// Versionが違ってたり、
					try
					{
						// Version
						List<byte[]> bufList	= new List<byte[]>();
						// Handshake message: VersionID as a 4-byte int, the password's byte length
						// as a 4-byte int, then the password bytes if there are any.
						bufList.Add( BitConverter.GetBytes( this.VersionID ) );
						
						// パスワード
						byte[] pass = System.Text.Encoding.UTF8.GetBytes( this.Password );
						// The password is cut to its first 32 UTF-8 bytes, and the length sent is
						// the cut length.
						if( pass.Length > 32 )
						{
							pass = pass.Take( 32 ).ToArray();
						}
						bufList.Add( BitConverter.GetBytes( pass.Length ) );
						
						if( pass.Length > 0 )
						{
							bufList.Add( pass );
						}
						
						byte[] buf	= bufList.SelectMany( a => a ).ToArray();
						
						this.socket.Send( buf );
						
						// バージョン・パスワードチェック
						byte[] result = new byte[4];
						this.socket.Receive( result, 4, SocketFlags.None );
						
						// Only a reply of 1 means the version and password were accepted.
						if( BitConverter.ToInt32( result, 0 ) != 1 )
						{
							throw new System.Exception("接続失敗");								
						}
					}
					catch( System.Exception )
					{
						// A refused handshake leaves State at Disconnect, so Update keeps
						// returning false.
						this.connectResult	= null;
						this.socket.Close();
						this.socket			= null;
						this.State			= ClientState.Disconnect;
						
						return;
					}
					
					// ソケットオプション再設定
					this.socket.SendTimeout		= 0;
					this.socket.ReceiveTimeout	= 0;
					
					this.State		= ClientState.Connected;
					// Starts with id -1; Update sets the real id once the initialization message
					// arrives.
					this.client		= new InternalClient( -1, this.socket );
					this.client.PrintsDebug = this.PrintsDebug;
					this.client.Start();
				}
				catch
				{
					// Errors from EndConnect, such as a refused connection, get the same reset as
					// a failed handshake.
					this.connectResult	= null;
					if( this.socket != null ) this.socket.Close();
					this.socket			= null;
					this.State = ClientState.Disconnect;
				}
			}
		}


		public override string ToString()
		{
			// Also serves as the prefix of PrivateStop's log line.
			return "Client : id = " + this.ID.ToString() + " : ";
		}

		private void WriteLine( string format, params object[] args )
		{
			if( this.PrintsDebug )
			{
				Console.WriteLine( format, args );
			}
		}
	}
}
