/*
 * Runs the host side of a lockstep session over TCP. A background accept thread screens each
 * incoming socket (block list, room size, optional callback, then a version and password
 * handshake) and parks the accepted ones in a pending list. The game loop calls Update once per
 * frame. Update starts pending players, waits for one input from each active player, drops players
 * that go silent or send bad data, and broadcasts one frame buffer listing joins, leaves, every
 * input and an optional host payload. The two threads share the player lists under clientsLock and
 * the block list under its own lock, and every 120 frames Update can also send timing pings whose
 * replies are matched to recorded send times.
 */
#region

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Linq;
using pelvodex.net40Class;
using System.Security.Cryptography;

#endregion

namespace pelvodex.Network.MultiPlayer
{
    /// <summary>
    /// マルチプレイ用サーバー
    /// </summary>
    public class Server
    {
        /// <summary>
        /// 無通信だった場合に切断する時間 ms
        /// （ただし、自分がサーバーの時は、自分のタイムアウト）
        /// </summary>
        public int ClientTimeout { get; set; }

        /// <summary>
        /// デバッグ出力フラグ
        /// </summary>
        public bool PrintsDebug { get; set; }

        /// <summary>
        /// クライアント側でサーバーのRTTを測るフラグ
        /// </summary>
        public bool DoesCheckRTT { get; set; }

        /// <summary>
        /// 接続時のデータ要求
        /// </summary>
        public GetInitializeBuffer GetInitializeBuffer { get; set; }

        /// <summary>
        /// 接続要求時のイベント
        /// </summary>
        public CanConnectEventHandler CanConnectEventHandler { get; set; }

        /// <summary>
        /// サーバー自身が送りたいデータを要求する
        /// </summary>
        public Func<byte[]> GetServerFrameBuffer { get; set; }

        /// <summary>
        /// クライアントの送ってきたデータを変更するイベント
        /// </summary>
        public Action<System.Collections.Generic.IDictionary<int, byte[]>> EditFrameBuffer { get; set; }

        /// <summary>
        /// 通信バージョンID(この値がクライアントと一致しないと接続できない)
        /// </summary>
        public int VersionID { get; set; }

        /// <summary>
        /// Port that StartAccept binds on every IPv4 interface.
        /// </summary>
        private int port = 0;
        /// <summary>
        /// Room size that IsMaxClient compares against active plus pending players.
        /// </summary>
        private int maxConnectClient = -1;
        /// <summary>
        /// Sent to each new player in its start message; it also sets how many placeholder inputs
        /// are queued for that player.
        /// </summary>
        private int delay = 0;

        /// <summary>
        /// Listening socket: created in StartAccept, closed and set to null by StopAccept, and used
        /// by both the accept thread and the accept callback.
        /// </summary>
        private Socket socket = null;
        /// <summary>
        /// Also acts as a liveness flag: OnAcceptRequest returns at once when this is null, so a
        /// callback that fires after StopAccept does nothing.
        /// </summary>
        private Thread acceptThread = null;
        /// <summary>
        /// Command queue driving the accept thread, where each Accept entry becomes one
        /// BeginAccept. Every exit path of OnAcceptRequest therefore queues another Accept to keep
        /// exactly one accept pending. The object is also the lock held by StartAccept and by the
        /// accept callback.
        /// </summary>
        private GuardedSuspention<AcceptThreadCommand> acceptThreadCommands = new GuardedSuspention<AcceptThreadCommand>();

        /// <summary>
        /// Next player ID. It advances only when a connection passes every check, so IDs are never
        /// reused for the life of the server and rejected sockets use none.
        /// </summary>
        private int clientID = 0;
        /// <summary>
        /// Players the accept thread has admitted but that have not been started yet; the next
        /// Update moves them into clients. Both lists are guarded by clientsLock.
        /// </summary>
        private List<InternalClient> newClients = new List<InternalClient>();
        private LinkedList<InternalClient> clients = new LinkedList<InternalClient>();

        /// <summary>
        /// Frame number carried by every broadcast and start message; it advances once per Update.
        /// </summary>
        private int frame = 0;
        private object clientsLock = new object();
        private bool isRunning = false;

        /// <summary>
        /// Two-stage block list. A first offense only records the address as a candidate; a repeat
        /// moves it into blackLists, which OnAcceptRequest checks. Neither set is ever emptied
        /// here.
        /// </summary>
        private HashSet<IPAddress> blackListCandidates = new HashSet<IPAddress>();
        private HashSet<IPAddress> blackLists = new HashSet<IPAddress>();

        /// <summary>
        /// Ping send times keyed by the frame number the ping carried, so a reply's ID can be
        /// matched back to its send time. It is locked on itself because replies arrive through
        /// player callbacks.
        /// </summary>
        private SortedDictionary<int, DateTime> rttStartTime = new SortedDictionary<int, DateTime>();


        /// <summary>
        /// パスワード
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// A maxConnect of 0 is accepted here, since only negatives throw, but it makes IsMaxClient
        /// always true, so every connection is refused. The timeout defaults to 4000 ms and the
        /// password to empty, which the handshake matches with a zero length.
        /// </summary>
        public Server(int port, int maxConnect, int delay)
        {
            if (maxConnect < 0) throw new Exception();
            this.port = port;
            this.maxConnectClient = maxConnect;
            this.delay = delay;
            this.ClientTimeout = 4000;
            this.PrintsDebug = false;
            this.Password = String.Empty;
        }

        /// <summary>
        /// サーバー起動
        /// </summary>
        public bool Start()
        {
            // Nothing clears isRunning, so a second Start on the same instance throws, even after
            // Stop. The result is StartAccept's: false when binding fails with AddressAlreadyInUse,
            // true otherwise.
            if (isRunning) throw new Exception();
            isRunning = true;
            return StartAccept();
        }

        /// <summary>
        /// 通信更新
        /// </summary>
        public void Update()
        {
            //
            // 新規接続者適応フェイズ
            //

            List<InternalClient> applyClients = new List<InternalClient>();

            // Everything below runs under clientsLock, including the blocking wait for each
            // player's input. AddClient in the accept callback and the count properties therefore
            // wait until the whole frame is finished.
            lock (clientsLock)
            {
                foreach (InternalClient c in newClients)
                {
                    // A socket that dropped between acceptance and this frame is skipped. The
                    // Clear below then discards it without a start message and without an entry in
                    // the join list.
                    if (!c.IsConnected) continue;

                    //
                    // ダミーのデータを入れる
                    //
                    for (int i = 0; i < delay * 2; i++)
                    {
                        // The receive phase pops exactly one entry per active player each frame,
                        // so these delay*2 placeholders are consumed during the player's first
                        // delay*2 frames. With delay 3, six frames pass before the player's own
                        // inputs are needed.
                        BufferObject buf = BufferController.CreateData(new Data() { });
                        c.InsertReceivedQueue(buf);
                    }

                    c.Start();

                    //
                    // 初期化用データ送信
                    //
                    InitializeData initializeData = new InitializeData();
                    // The start message gives the player its ID, the frame it joins at and the
                    // delay. Its Buffer comes from GetInitializeBuffer for that ID, or is empty
                    // when no callback is set.
                    initializeData.ID = c.ID;
                    initializeData.Frame = frame;
                    initializeData.Delay = delay;
                    if (this.GetInitializeBuffer != null)
                        initializeData.Buffer = this.GetInitializeBuffer(c.ID);
                    else
                        initializeData.Buffer = new byte[0];

                    c.Send(BufferController.CreateInitializeClientBuffer(initializeData));

                    //
                    // 初期化データを送ったクライアントをリストに格納
                    //
                    applyClients.Add(c);
                    // The player joins the active list in this same frame, so the receive loop
                    // below already waits for its input and the broadcast below already reaches
                    // it.
                    clients.AddLast(c);

                    WriteLine("Server : Apply New Client {0} frame = {1}", c.ID, frame);
                }

                newClients.Clear();

                //
                // 送信データの内容 of 数
                // １、参加者データ数
                // ２〜。参加者情報
                // 切断者データ数
                // 切断者情報
                // 毎フレーム情報数
                // 毎フレーム情報
                // サーバーからのフレーム毎データ
                //
                var bufferList = new List<byte>();

                // Frame buffer layout, with all integers in BitConverter's native byte order: join
                // count and IDs; leave count and IDs; input count, then ID, length and bytes for
                // each input; then the host payload length and bytes. Example: no joins or leaves,
                // players 0 and 2 sending 3 and 5 bytes, no host payload gives 4 + 4 + 4 + (8+3) +
                // (8+5) + 4 = 40 bytes.
                bufferList.AddRange(BitConverter.GetBytes(applyClients.Count));
                foreach (InternalClient c in applyClients)
                {
                    bufferList.AddRange(BitConverter.GetBytes(c.ID));
                }


                //
                // データ受信フェイズ
                //

                HashSet<InternalClient> stopClients = new HashSet<InternalClient>();
                // Keyed by player ID; being a SortedDictionary, it writes inputs in ascending ID
                // order whatever order the player list holds.
                var sendDatas = new SortedDictionary<int, byte[]>();
                foreach (InternalClient c in clients)
                {
                    //
                    // 入ってきてなかったらちょっと待つ
                    //

                    DateTime startTime = DateTime.Now;

                    // Polls in 1 ms steps, one player after another, so a frame can take up to
                    // ClientTimeout for each silent player. A ClientTimeout of 0 or less waits for
                    // as long as the player stays connected.
                    while (c.IsConnected && c.GetReceivedQueueCount() == 0)
                    {
                        Thread.Sleep(1);

                        DateTime nowTime = DateTime.Now;

                        if (ClientTimeout > 0)
                        {
                            //
                            // タイムアウト
                            //
                            if ((int)(nowTime - startTime).TotalMilliseconds > ClientTimeout)
                            {
                                //
                                // 他人に迷惑かけすぎは排除
                                //
                                AddBlackList(c.IPAddress);

                                // A timed-out player is stopped, and because its queue is still
                                // empty it falls into the branch below that adds it to
                                // stopClients. AddBlackList only makes the address a candidate the
                                // first time, so a single timeout does not block it.
                                c.Stop();
                                break;
                            }
                        }
                    }

                    //
                    // 入ってきてたら
                    //
                    if (c.GetReceivedQueueCount() > 0)
                    {
                        // Only one input is taken per player per frame; any extra queued inputs
                        // stay for later frames.
                        BufferObject buf = c.PopReceivedQueue();

                        //
                        // 性悪サーバー対策
                        //
                        if (buf.AvailableSize > 0)
                        {
                            //
                            // データ変換
                            //
                            Data data = BufferController.ResumeData(buf) as Data;

                            // An entry that does not resume as Data counts as a fault: the player
                            // gets a block-list strike, is stopped, and is announced as leaving in
                            // this same frame.
                            if (data != null)
                            {
                                sendDatas.Add(c.ID, data.Buffer);
                            }
                            else
                            {
                                //
                                // このクライアントからのデータを無しとして処理
                                //

                                //
                                // 他人に迷惑かけすぎは排除
                                //
                                AddBlackList(c.IPAddress);

                                stopClients.Add(c);
                                c.Stop();
                            }
                        }
                        else
                        {
                            //
                            // 不正だからコネクション切る
                            //

                            //
                            // 他人に迷惑かけすぎは排除
                            //
                            AddBlackList(c.IPAddress);

                            // An empty entry takes the same path as an unreadable one.
                            stopClients.Add(c);
                            c.Stop();
                        }

                        // Discard runs on every popped entry, whichever branch was taken.
                        buf.Discard();
                    }
                    else
                    {
                        // Reached when the wait ended with nothing queued: a disconnect, a
                        // timeout, or a player stopped earlier, for example by RemoveClient.
                        stopClients.Add(c);
                    }
                }

                //
                // 切断処理
                //
                foreach (InternalClient c in stopClients)
                {
                    // Removal happens here, after the receive loop, because clients cannot be
                    // changed while that loop is enumerating it.
                    clients.Remove(c);
                    c.Stop();
                }

                bufferList.AddRange(BitConverter.GetBytes(stopClients.Count));
                foreach (InternalClient c in stopClients)
                {
                    bufferList.AddRange(BitConverter.GetBytes(c.ID));
                }

                //
                // 受け取ったバッファを外部で編集する
                //
                if (EditFrameBuffer != null)
                {
                    // Runs after departed players are gone and before serialization, so whatever
                    // entries this callback adds, changes or removes by ID are exactly what the
                    // players receive.
                    EditFrameBuffer(sendDatas);
                }



                //
                // 送るバッファをまとめる
                //
                bufferList.AddRange(BitConverter.GetBytes(sendDatas.Count));
                foreach (var pair in sendDatas)
                {
                    bufferList.AddRange(BitConverter.GetBytes(pair.Key));
                    bufferList.AddRange(BitConverter.GetBytes(pair.Value.Length));
                    bufferList.AddRange(pair.Value);
                }
                // Without a callback a zero length is still written, so the host section is always
                // present and the layout stays fixed.
                if (this.GetServerFrameBuffer != null)
                {
                    var buf = this.GetServerFrameBuffer();
                    bufferList.AddRange(BitConverter.GetBytes(buf.Length));
                    bufferList.AddRange(buf);
                }
                else
                {
                    bufferList.AddRange(BitConverter.GetBytes(0));
                }
                byte[] sendData = bufferList.ToArray();


                //
                // データ送信
                //

                Data frameData = new Data();
                // Every player gets its own BufferObject built from this same Data, tagged with
                // the current frame.
                frameData.Frame = frame;
                frameData.Buffer = sendData;

                foreach (InternalClient c in clients)
                {
                    var buffer = BufferController.CreateData(frameData);

                    c.Send(buffer);
                }


                //
                // RTT首尾データ
                //
                if (DoesCheckRTT)
                {
                    // Frame 0 is a multiple of 120, so the first ping goes out on the first Update
                    // and then every 120 frames, each carrying its frame number.
                    if (frame % 120 == 0)
                    {
                        // Pingを送る
                        foreach (InternalClient c in clients)
                        {
                            var buffer = BufferController.Serialize(new RTTData(frame, false));

                            c.Send(buffer);
                        }

                        lock (rttStartTime)
                        {
                            //
                            // リストに加える
                            // かつ、リストの古いRTTデータを消す
                            //

                            rttStartTime.Add(frame, DateTime.Now);

                            // Entries more than 3000 frames older than the current frame are
                            // pruned, which leaves at most 26 pings (keys frame, frame-120, down
                            // to frame-3000). A reply whose entry was pruned leaves RTTTime
                            // unchanged. Keys never collide because frame only ever increases.
                            var removeData = rttStartTime.Where(p => p.Key < frame - 3000).ToArray();
                            foreach (var pair in removeData)
                            {
                                rttStartTime.Remove(pair.Key);
                            }
                        }
                    }
                }

                // A player applied during this Update got this same number in its start message,
                // which matches the first broadcast it receives.
                frame += 1;
            }
        }

        /// <summary>
        /// サーバー停止
        /// </summary>
        public void Stop()
        {
            // Accepting stops before any player is stopped. Pending players are stopped too,
            // because they never reached the active list.
            StopAccept();

            lock (clientsLock)
            {
                foreach (InternalClient c in clients)
                {
                    c.Stop();
                }
                foreach (InternalClient c in newClients)
                {
                    c.Stop();
                }
                clients.Clear();
                newClients.Clear();
            }

            WriteLine("Server : Stop");
        }

        /// <summary>
        /// クライアント側で測ったサーバーのRTTをもらう(ただし、RTT表示がONになっている時)
        /// </summary>
        public pelvodex.net40Class.Tuple<int, int>[] GetRTTTimes()
        {
            // The list is copied under the lock so the loop below runs without holding it. Each
            // pair is (player ID, last round trip in ms), with int.MaxValue for a player whose
            // pings have not yet come back.
            InternalClient[] cs = null;
            lock (clientsLock)
            {
                cs = clients.ToArray();
            }

            pelvodex.net40Class.Tuple<int, int>[] ret = new pelvodex.net40Class.Tuple<int, int>[cs.Length];

            for (int i = 0; i < ret.Length; i++)
            {
                // The cast holds because AddClient, the only way into the lists, is called only
                // from OnAcceptRequest, which always creates InternalClientForServer.
                ret[i] = new pelvodex.net40Class.Tuple<int, int>(cs[i].ID, (cs[i] as InternalClientForServer).RTTTime);
            }

            return ret;
        }

        /// <summary>
        /// 指定したクライアントを、連絡なしに削除する。
        /// </summary>
        public void RemoveClient(int id, bool gotoBlackList = false)
        {
            lock (clientsLock)
            {
                // The player is stopped and its address blocked at once, but it stays in clients.
                // A later Update finds it disconnected and, once its queue is empty, drops it and
                // reports it as leaving.
                var cs = clients.Where(c => c.ID == id);
                foreach (var c in cs)
                {
                    // とりあえずブラックリストに加えておく
                    AddBlackList(c.IPAddress, true);
                    c.Stop();
                }
            }
        }

        /// <summary>
        /// ブラックリストに追加
        /// </summary>
        public void AddBlackList(IPAddress address, bool soon = false)
        {
            // Locks are taken blackLists first, then the candidates; OnAcceptRequest takes only
            // blackLists. Example: an address that times out in one frame becomes a candidate, a
            // second fault from it in any later frame blocks it, and soon=true blocks it on the
            // first call.
            lock (blackLists)
            {
                lock (blackListCandidates)
                {

                    //候補にあったら、もしくは早めの登録なら本登録
                    //どちらも無かったら候補登録
                    if (blackListCandidates.Contains(address) || soon)
                    {
                        blackLists.Add(address);
                    }
                    //該当しないなら、なにはともあれ候補登録
                    blackListCandidates.Add(address);
                }
            }
        }

        #region クライアント管理

        /// <summary>
        /// 最大クライアント数
        /// </summary>
        public int MaxClientCount
        {
            set
            {
                lock (clientsLock)
                {
                    // Unlike the constructor, zero is rejected here. The new limit only affects
                    // later connection attempts; players already above it stay.
                    if (value <= 0) throw new Exception();
                    this.maxConnectClient = value;
                }
            }
            get
            {
                lock (clientsLock)
                {
                    return maxConnectClient;
                }
            }
        }

        /// <summary>
        /// 現在の接続者数
        /// </summary>
        public int ClientCount
        {
            get
            {
                lock (clientsLock)
                {
                    // Pending players count too, so a burst of accepts between two Updates cannot
                    // exceed the limit.
                    return clients.Count + newClients.Count;
                }
            }
        }

        /// <summary>
        /// 接続者オーバー
        /// </summary>
        public bool IsMaxClient
        {
            get
            {
                lock (clientsLock)
                {
                    // Example: a limit of 4 with 3 active players and 1 pending gives true, so the
                    // next connection is refused.
                    return clients.Count + newClients.Count >= maxConnectClient;
                }
            }
        }


        /// <summary>
        /// 接続者許可
        /// </summary>
        private void AddClient(InternalClient client)
        {
            // Only queues the player; the next Update starts it and announces it.
            lock (clientsLock)
            {
                newClients.Add(client);
                WriteLine("Server : Add New Client {0}", client.ID);
            }
        }

        #endregion

        /// <summary>
        /// Player wrapper that turns replies to the server's pings into a round-trip time.
        /// </summary>
        private class InternalClientForServer : InternalClient
        {
            public int RTTTime
            {
                private set;
                get;
            }

            private Server server = null;

            public InternalClientForServer(int id, Socket socket, Server server)
                : base(id, socket)
            {
                this.server = server;
                // int.MaxValue stands for a player whose round trip has not been measured yet.
                RTTTime = int.MaxValue;

                this.OnReturnRTT += onReturnRTT;
            }
            /// <summary>
            /// The ID passed in is the frame number the ping carried. The time elapsed since that
            /// frame's recorded send time becomes RTTTime; a reply with no matching entry changes
            /// nothing.
            /// </summary>
            private void onReturnRTT(int id)
            {
                DateTime startTime;

                lock (server.rttStartTime)
                {
                    if (server.rttStartTime.TryGetValue(id, out startTime))
                    {
                        this.RTTTime = (int)(DateTime.Now - startTime).TotalMilliseconds;
                    }
                }
            }

        }

        /// <summary>
        /// Acceptスレッドを起動
        /// </summary>
        private bool StartAccept()
        {
            lock (acceptThreadCommands)
            {
                try
                {
                    //
                    // サーバー
                    //

                    socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    WriteLine("Server : Socket Create Port = {0}", this.port);

                    // Binds on every IPv4 interface; Listen below keeps up to 10 connections
                    // waiting to be accepted.
                    socket.Bind(new IPEndPoint(IPAddress.Any, this.port));
                    WriteLine("Server : Socket Bind");

                    socket.Listen(10);

                    // The first Accept is queued before the thread starts, so the thread's first
                    // command issues the initial BeginAccept.
                    acceptThreadCommands.Enqueue(AcceptThreadCommand.Accept);
                    acceptThread = new Thread(new ThreadStart(AcceptThread));
                    acceptThread.Start();

                    //
                    // 上のまでに失敗したらAcceptスレッドの起動なんてしない
                    //

                    WriteLine("Server : Start Accept");
                }
                catch (SocketException ex)
                {
                    //
                    // すでに起動していた。
                    //
                    if (ex.ErrorCode == (int)SocketError.AddressAlreadyInUse)
                    {
                        // Only this error code turns into a false return; any other socket error
                        // propagates to the caller of Start.
                        return false;
                    }
                    else
                    {
                        throw ex;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Acceptスレッドを終了
        /// </summary>
        public void StopAccept()
        {
            // Exit is queued behind any pending Accept, and Join waits for the thread to read it.
            // The socket is closed only after that.
            if (acceptThread != null && acceptThread.IsAlive)
            {
                acceptThreadCommands.Enqueue(AcceptThreadCommand.Exit);
                acceptThread.Join();
            }
            acceptThread = null;

            if (socket != null)
            {
                // Closing completes any outstanding BeginAccept. Its callback sees acceptThread
                // set to null and returns before calling EndAccept.
                socket.Close();
            }
            socket = null;

            WriteLine("Server : Stop Accept");
        }

        private void AcceptThread()
        {
            while (true)
            {
                // Each Accept starts one asynchronous accept. The callback, not this loop, queues
                // the next one, so connections are handled one at a time.
                AcceptThreadCommand command = acceptThreadCommands.Dequeue();
                if (command == AcceptThreadCommand.Accept)
                {
                    socket.BeginAccept(new AsyncCallback(OnAcceptRequest), null);
                }
                else if (command == AcceptThreadCommand.Exit)
                {
                    break;
                }
            }
            WriteLine("Server : Exit AcceptThread");
        }

        private void OnAcceptRequest(IAsyncResult ar)
        {
            lock (acceptThreadCommands)
            {
                // Once StopAccept has run, nothing below touches the closed socket.
                if (acceptThread == null) return;

                Socket client = socket.EndAccept(ar);

                //
                // ブラックリスト
                //
                lock (blackLists)
                {
                    // Checked before anything is read, so a blocked address is closed without a
                    // handshake reply.
                    if (blackLists.Contains((((IPEndPoint)client.RemoteEndPoint).Address)))
                    {
                        client.Shutdown(SocketShutdown.Both);
                        client.Close();
                        acceptThreadCommands.Enqueue(AcceptThreadCommand.Accept);
                        WriteLine("Server : Denied. BlackLists.");
                        return;
                    }
                }

                //
                // 接続者数オーバー
                //
                if (IsMaxClient)
                {
                    // Refused before the handshake, and without a block-list strike.
                    client.Shutdown(SocketShutdown.Both);
                    client.Close();
                    acceptThreadCommands.Enqueue(AcceptThreadCommand.Accept);
                    WriteLine("Server : Denied. Max Client.");
                    return;
                }

                //
                // 接続者チェック
                //
                if (this.CanConnectEventHandler != null)
                {
                    // The callback sees the raw socket before any handshake bytes are read. A
                    // false result closes it without a strike.
                    if (this.CanConnectEventHandler(client) == false)
                    {
                        client.Shutdown(SocketShutdown.Both);
                        client.Close();
                        acceptThreadCommands.Enqueue(AcceptThreadCommand.Accept);
                        WriteLine("Server : Denied. CanConnectEventHandler.");
                        return;
                    }
                }


                // These 1000 ms limits bound only the handshake; they are reset to 0, meaning no
                // limit, once it succeeds.
                client.SendTimeout = 1000;
                client.ReceiveTimeout = 1000;
                try
                {
                    //
                    // パスワードチェック
                    //

                    var buffer = new byte[1024];

                    // Handshake: the player sends an Int32 version ID and an Int32 password
                    // length, then that many password bytes, of which at most 32 are read.
                    client.Receive(buffer, 8, SocketFlags.None);

                    var receiveVersionID = BitConverter.ToInt32(buffer, 0);
                    // Example: a claimed length of 100 is cut to 32, and 32 bytes are read. A
                    // negative length is kept as it is, no bytes are read, and it can never equal
                    // the host password's length, so the check fails.
                    var receivePasswordBufferSize = Math.Min(BitConverter.ToInt32(buffer, 4), 32);

                    if (receivePasswordBufferSize > 0)
                    {
                        client.Receive(buffer, receivePasswordBufferSize, 0);
                    }

                    // The host password is cut to its first 32 UTF-8 bytes to match the cap.
                    // Example: "abc" gives 3 bytes, and only a length of 3 followed by those same
                    // bytes passes.
                    var passwordData = System.Text.Encoding.UTF8.GetBytes(this.Password);
                    if (passwordData.Length > 32)
                    {
                        passwordData = passwordData.Take(32).ToArray();
                    }

                    bool passwordOK = receivePasswordBufferSize == passwordData.Length;

                    if (passwordOK)
                    {
                        for (int i = 0; i < receivePasswordBufferSize; i++)
                        {
                            if (buffer[i] != passwordData[i])
                            {
                                passwordOK = false;
                                break;
                            }
                        }
                    }

                    //
                    // パスワードOKの事を通知
                    //
                    if (passwordOK && this.VersionID == receiveVersionID)
                    {
                        // The reply is a single Int32, sent before any close: 1 only when both the
                        // password and the version match, 0 otherwise.
                        client.Send(BitConverter.GetBytes(1));
                    }
                    else
                    {
                        client.Send(BitConverter.GetBytes(0));
                    }

                    if (passwordOK == false)
                    {
                        // A wrong password closes the socket without a block-list strike. A
                        // version mismatch below, or any exception including a handshake timeout,
                        // adds one.
                        client.Shutdown(SocketShutdown.Both);
                        client.Close();
                        acceptThreadCommands.Enqueue(AcceptThreadCommand.Accept);
                        WriteLine("Server : Denied. Password.");
                        return;
                    }

                    if (this.VersionID != receiveVersionID)
                    {
                        this.AddBlackList(((IPEndPoint)client.RemoteEndPoint).Address);
                        client.Shutdown(SocketShutdown.Both);
                        client.Close();
                        acceptThreadCommands.Enqueue(AcceptThreadCommand.Accept);
                        WriteLine("Server : Denied. VersionID.");
                        return;
                    }


                }
                catch (Exception)
                {
                    this.AddBlackList(((IPEndPoint)client.RemoteEndPoint).Address);
                    client.Shutdown(SocketShutdown.Both);
                    client.Close();
                    acceptThreadCommands.Enqueue(AcceptThreadCommand.Accept);
                    WriteLine("Server : Denied. Timeout.");
                    return;
                }
                client.SendTimeout = 0;
                client.ReceiveTimeout = 0;


                //
                // 接続許可
                //

                int id = clientID;
                clientID += 1;

                InternalClientForServer newClient = new InternalClientForServer(id, client, this);
                newClient.PrintsDebug = PrintsDebug;
                newClient.Name = id.ToString() + " in Server";

                // The player waits in newClients until the next Update starts it. AddClient takes
                // clientsLock, so this call waits while an Update is running.
                AddClient(newClient);

                // Re-arms the accept loop for the next connection.
                acceptThreadCommands.Enqueue(AcceptThreadCommand.Accept);
            }
        }

        /// <summary>
        /// Prints to the console only when PrintsDebug is set.
        /// </summary>
        private void WriteLine(String format, params object[] args)
        {
            if (PrintsDebug)
            {
                Console.WriteLine(format, args);
            }
        }

        /// <summary>
        /// Commands for the accept thread: Accept asks for one more pending accept, and Exit ends
        /// the loop.
        /// </summary>
        private enum AcceptThreadCommand
        {
            Accept,
            Exit,
        }
    }
}
