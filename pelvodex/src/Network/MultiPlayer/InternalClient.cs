/*
 * Wraps one connected socket and frames traffic as a 4-byte length followed by a payload.
 * Receiving is a chain of asynchronous callbacks: OnReceiveSize collects the header, and OnReceive
 * collects the body. Each finished message either triggers RTT handling or lands in receiveQueue
 * before the next header read is posted. Sending runs on its own thread, which takes one buffer at
 * a time from sendQueue, prefixes its length and blocks on sendEvent until OnSend reports
 * completion, so at most one send is in flight. lockObject serialises all socket use, and
 * CloseSocket, which sets socket to null, is the single shutdown point.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace pelvodex.Network.MultiPlayer
{
    internal class InternalClient
    {
        /// <summary>
        /// Largest payload length accepted from a header; a larger value closes the connection
        /// instead of starting a body read.
        /// </summary>
        private const int MaxReceiveSize = 8192;
        private const int ErrorCode_SoftwareCausedConnectionAbort = 10053;
        private const int ErrorCode_ConnectionResetByPeer = 10054;

        public string Name { get; set; }
        public bool PrintsDebug { get; set; }

        public int ID { get; private set; }
        /// <summary>
        /// Stays true until CloseSocket clears the socket field; it does not query the socket's own
        /// Connected state.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return socket != null;
            }
        }

        public IPAddress IPAddress { get; private set; }

        /// <summary>
        /// Guards socket and every call on it from the receive callbacks, the send completion and
        /// the send thread.
        /// </summary>
        private object lockObject = new object();
        private Socket socket = null;


        private Thread sendThread = null;
        /// <summary>
        /// SendThread resets this before each send and then waits on it, and every path that
        /// finishes or abandons that send sets it, so the thread never posts a second send before
        /// the first completes.
        /// </summary>
        private ManualResetEvent sendEvent = new ManualResetEvent(false);
        /// <summary>
        /// Consumed by SendThread; a null entry tells that thread to exit.
        /// </summary>
        private GuardedSuspention<BufferObject> sendQueue = new GuardedSuspention<BufferObject>();

        /// <summary>
        /// Filled by the receive callbacks and by InsertReceivedQueue, and drained by the game
        /// through PopReceivedQueue.
        /// </summary>
        private ThreadSafeQueue<BufferObject> receiveQueue = new ThreadSafeQueue<BufferObject>();
        
        /// <summary>
        /// Called with the ID from an RTTData when a ReturnRTT message arrives; it runs inside the
        /// receive callback while lockObject is held.
        /// </summary>
        public Action<int> OnReturnRTT = null;

        /// <summary>
        /// The socket must already be connected, since its RemoteEndPoint is cast to IPEndPoint to
        /// fill IPAddress.
        /// </summary>
        public InternalClient(int id, Socket socket)
        {
            this.ID = id;

            this.socket = socket;
            // Disables Nagle's algorithm so small messages such as RTT pings are not held back for
            // batching.
            this.socket.NoDelay = true;

            this.IPAddress = ((IPEndPoint)socket.RemoteEndPoint).Address;
            this.PrintsDebug = false;
            
        }

        public void SetID(int id)
        {
            this.ID = id;
        }

        /// <summary>
        /// Call once after construction; each call starts a send thread and posts a header read.
        /// </summary>
        public void Start()
        {
            sendThread = new Thread(SendThread);
            sendThread.Start();

            BeginReceive();
        }


        /// <summary>
        /// The send thread is stopped and joined before the socket is closed under the lock.
        /// SendThread only dequeues the stop sentinel after the previous send has signalled
        /// sendEvent, so no send is mid-way when the socket is closed.
        /// </summary>
        public void Stop()
        {
            if (sendThread != null)
            {
                StopSendThread();
                sendThread.Join();
                sendThread = null;
            }

            lock (lockObject)
            {
                CloseSocket();
            }

            WriteLine("{0}Stop.", this.ToString());
        }



        /// <summary>
        /// Lets other code place a message in the same queue the game reads network messages from.
        /// </summary>
        public void InsertReceivedQueue(BufferObject buf)
        {
            receiveQueue.Enqueue(buf);
        }

        public BufferObject PopReceivedQueue()
        {
            return receiveQueue.Dequeue();
        }

        public int GetReceivedQueueCount()
        {
            return receiveQueue.Count;
        }

        #region Receive

        /// <summary>
        /// Posts the first 4-byte header read into a fresh buffer; later reads are posted from the
        /// callbacks, so one read is outstanding at a time.
        /// </summary>
        private void BeginReceive()
        {
            BufferObject buffer = BufferObject.Create();
            socket.BeginReceive(buffer.Buffer, 0, 4, SocketFlags.None, OnReceiveSize, buffer);
        }

        /// <summary>
        /// Header callback; it either reposts itself for the missing header bytes, starts a body
        /// read or queues an empty message.
        /// </summary>
        private void OnReceiveSize(IAsyncResult ar)
        {
            lock (lockObject)
            {
                // CloseSocket may already have run on another thread; returning here ends the
                // receive chain without posting another read.
                if (socket == null)
                {
                    return;
                }

                BufferObject buffer = (BufferObject)ar.AsyncState;
                int readsize = GetReceiveSize(ar);

                // Zero means GetReceiveSize has already closed the connection, so the chain stops
                // and the buffer is released.
                if (readsize == 0)
                {
                    buffer.Discard();
                    return;
                }

                buffer.AvailableSize += readsize;
                try
                {
                    if (buffer.AvailableSize == 4)
                    {
                        // Decoded with BitConverter in machine byte order, matching the
                        // BitConverter.GetBytes call that writes the header in SendThread.
                        int size = BitConverter.ToInt32(buffer.Buffer, 0);
                        if (size > MaxReceiveSize)
                        {
                            if (CloseSocket())
                            {
                                WriteLine("{0}The size of buffer is over {1}.", this.ToString(), size);
                            }
                            return;
                        }

                        // A size of zero or below goes to the else branch and is queued as an
                        // empty message with no body read.
                        if (size > 0)
                        {
                            // The same buffer is reused for the body, and the expected length is
                            // kept in UserData for OnReceive to compare against.
                            buffer.Reset();
                            buffer.UserData = size;
                            socket.BeginReceive(buffer.Buffer, 0, size, SocketFlags.None, OnReceive, buffer);
                        }
                        else
                        {
                            buffer.Reset();
                            receiveQueue.Enqueue(buffer);

                            buffer = BufferObject.Create();
                            socket.BeginReceive(buffer.Buffer, 0, 4, SocketFlags.None, OnReceiveSize, buffer);
                        }
                    }
                    else
                    {
                        // TCP may deliver the header in pieces, so the read is reposted for the
                        // remainder. Example: after 3 bytes, the next read asks for 4 - 3 = 1 byte
                        // at offset 3.
                        socket.BeginReceive(buffer.Buffer, 
                            buffer.AvailableSize, 4 - buffer.AvailableSize, 
                            SocketFlags.None, OnReceiveSize, buffer);
                    }
                }
                catch (SocketException e)
                {
                    buffer.Discard();

                    // Only connection aborts and resets are treated as a disconnect; any other
                    // SocketException is rethrown from the callback.
                    if (e.ErrorCode == ErrorCode_SoftwareCausedConnectionAbort)
                    {
                        if (CloseSocket())
                        {
                            WriteLine("{0}Software caused connection abort.", this.ToString());
                        }
                    }
                    else if (e.ErrorCode == ErrorCode_ConnectionResetByPeer)
                    {
                        if (CloseSocket())
                        {
                            WriteLine("{0}SockeError Connection reset by peer.", this.ToString());
                        }
                    }
                    else
                    {
                        throw e;
                    }
                }
            }
        }

        /// <summary>
        /// Body callback; it accumulates partial reads until AvailableSize equals the length in
        /// UserData. Example: a 100-byte body arriving as 60 then 40 bytes makes the second read
        /// ask for 100 - 60 = 40 bytes at offset 60.
        /// </summary>
        private void OnReceive(IAsyncResult ar)
        {
            lock (lockObject)
            {
                if (socket == null)
                {
                    return;
                }

                BufferObject buffer = (BufferObject)ar.AsyncState;
                int readsize = GetReceiveSize(ar);

                if (readsize == 0)
                {
                    buffer.Discard();
                    return;
                }

                buffer.AvailableSize += readsize;
                int bufferSize = (int)buffer.UserData;
                try
                {
                    if (buffer.AvailableSize == bufferSize)
                    {
                        // RTT messages are handled here and never reach receiveQueue; every other
                        // type is queued for the game.
                        BufferType type = BufferController.GetBufferType(buffer);
                        switch(type)
                        {
                            case BufferType.ReturnRTT:
                                if (OnReturnRTT != null)
                                {
                                    RTTData data = BufferController.ResumeData(buffer) as RTTData;
                                    OnReturnRTT(data.ID);
                                }
                                buffer.Discard();
                                break;

                            // A ping from the peer is echoed back with IsReturn set. It goes
                            // through the normal send queue, so the reply is sent after anything
                            // already queued.
                            case BufferType.SendRTT:
                                RTTData rttData = BufferController.ResumeData(buffer) as RTTData;
                                rttData.IsReturn = true;
                                Send(BufferController.Serialize(rttData));
                                buffer.Discard();
                                break;

                            default:
                                receiveQueue.Enqueue(buffer);
                                break;
                        }

                        // A fresh buffer is used for the next header whatever the type, since a
                        // queued buffer now belongs to receiveQueue.
                        buffer = BufferObject.Create();
                        socket.BeginReceive(buffer.Buffer, 0, 4, SocketFlags.None, OnReceiveSize, buffer);
                    }
                    else
                    {
                        socket.BeginReceive(buffer.Buffer,
                            buffer.AvailableSize, bufferSize - buffer.AvailableSize,
                            SocketFlags.None, OnReceive, buffer);
                    }
                }
                catch (SocketException e)
                {
                    buffer.Discard();

                    if (e.ErrorCode == ErrorCode_SoftwareCausedConnectionAbort)
                    {
                        if (CloseSocket())
                        {
                            WriteLine("{0}Software caused connection abort.", this.ToString());
                        }
                    }
                    else if (e.ErrorCode == ErrorCode_ConnectionResetByPeer)
                    {
                        if (CloseSocket())
                        {
                            WriteLine("{0}SockeError Connection reset by peer.", this.ToString());
                        }
                    }
                    else
                    {
                        throw e;
                    }
                }
            }
        }

        /// <summary>
        /// Ends the pending receive and maps every failure to 0. An exception from EndReceive and a
        /// zero-byte read (the peer closed its side) both close the socket, so callers only need to
        /// test for 0.
        /// </summary>
        private int GetReceiveSize(IAsyncResult ar)
        {
            int readsize = 0;
            try
            {
                readsize = socket.EndReceive(ar);
            }
            catch
            {
                if (CloseSocket())
                {
                    WriteLine("{0}Disconnect. Exception in OnReceive.", this.ToString());
                }
                return 0;
            }

            if (readsize < 1)
            {
                if (CloseSocket())
                {
                    WriteLine("{0}Disconnect. The size of received buffer is zero.", this.ToString());
                }
                return 0;
            }

            return readsize;
        }

        #endregion

        #region Send
        /// <summary>
        /// Only queues the buffer; SendThread does the write, so callers never block on the
        /// network.
        /// </summary>
        public void Send(BufferObject buffer)
        {
            sendQueue.Enqueue(buffer);
        }

        /// <summary>
        /// SendThread exits on reaching the null sentinel, after the buffers queued ahead of it.
        /// </summary>
        private void StopSendThread()
        {
            sendQueue.Enqueue(null);
            WriteLine("{0}Stop SendThread.", this.ToString());
        }

        private void SendThread()
        {
            while(true)
            {
                BufferObject buffer = sendQueue.Dequeue();
                if (buffer != null)
                {
                    // Reset comes before BeginSend, so a completion that calls Set before WaitOne
                    // is reached is not lost.
                    sendEvent.Reset();

                    lock (lockObject)
                    {
                        // With no usable socket, the buffer is skipped and the event is set, so
                        // the loop moves on toward the stop sentinel.
                        if (socket != null && socket.Connected)
                        {
                            try
                            {
                                // Example: a 12-byte payload becomes a 16-byte array, with the
                                // length 12 in bytes 0 to 3 and the payload from byte 4.
                                byte[] data = new byte[buffer.AvailableSize + 4];
                                BitConverter.GetBytes(buffer.AvailableSize).CopyTo(data, 0);
                                Array.Copy(buffer.Buffer, 0, data, 4, buffer.AvailableSize);

                                // The original BufferObject, not the framed copy, is passed as
                                // state so OnSend can Discard it.
                                socket.BeginSend(data, 0, 4 + buffer.AvailableSize,
                                    SocketFlags.None, OnSend, buffer);
                            }
                            catch(SocketException e)
                            {
                                if (e.ErrorCode == ErrorCode_SoftwareCausedConnectionAbort)
                                {
                                    if (CloseSocket())
                                    {
                                        WriteLine("{0}Software caused connection abort.", this.ToString());
                                    }
                                }
                                else if (e.ErrorCode == ErrorCode_ConnectionResetByPeer)
                                {
                                    if (CloseSocket())
                                    {
                                        WriteLine("{0}SockeError Connection reset by peer.", this.ToString());
                                    }
                                }
                                else
                                {
                                    throw e;
                                }

                                // Set here because no send was started, so WaitOne would otherwise
                                // wait for an OnSend that never comes.
                                sendEvent.Set();
                            }
                        }
                        else
                        {
                            sendEvent.Set();
                        }
                    }

                    // Waits outside the lock, since OnSend needs lockObject before it can signal
                    // completion.
                    sendEvent.WaitOne();
                }
                else
                {
                    WriteLine("{0}Exit SendThread.", this.ToString());
                    return;
                }
            }
        }

        /// <summary>
        /// Every return path sets sendEvent, which is what releases SendThread for its next buffer.
        /// </summary>
        private void OnSend(IAsyncResult ar)
        {
            lock (lockObject)
            {
                if (socket == null)
                {
                    sendEvent.Set();
                    return;
                }

                int writeSize = 0;
                try
                {
                    writeSize = socket.EndSend(ar);
                }
                catch
                {
                    if (CloseSocket())
                    {
                        WriteLine("{0}Disconnect. Exception in OnSend.", this.ToString());
                    }
                    sendEvent.Set();
                    return;
                }

                if (writeSize < 1)
                {
                    if (CloseSocket())
                    {
                        WriteLine("{0}Disconnect. The size of sent buffer is zero.", this.ToString());
                    }
                    sendEvent.Set();
                    return;
                }

                // The sent buffer is discarded only after a successful EndSend.
                BufferObject buf = (BufferObject)ar.AsyncState;
                buf.Discard();

                sendEvent.Set();
            }
        }

        #endregion

        /// <summary>
        /// Every caller holds lockObject. Returns true only for the call that actually cleared the
        /// socket, so the failure paths print their disconnect message once. Each call also queues
        /// a stop sentinel, which ends SendThread after the buffers already queued. Shutdown runs
        /// only while the socket reports Connected; Close runs in either case, and the field is
        /// set to null.
        /// </summary>
        private bool CloseSocket()
        {
            StopSendThread();
            if (socket != null)
            {
                if (socket.Connected)
                {
                    socket.Shutdown(SocketShutdown.Both);
                }
                socket.Close();
                socket = null;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Used as the prefix of debug lines; for example, Name "P1" gives "InternalClient : P1 :
        /// Stop.".
        /// </summary>
        public override string ToString()
        {
            return "InternalClient : " + Name + " : ";
        }

        /// <summary>
        /// Writes to the console only when PrintsDebug is set, and the constructor leaves it false.
        /// </summary>
        private void WriteLine(string format, params object[] args)
        {
            if (PrintsDebug)
            {
                Console.WriteLine(format, args);
            }
        }
    }
}
