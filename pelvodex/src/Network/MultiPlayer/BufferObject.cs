/*
 * Pools fixed 8192-byte buffers in a thread-safe queue so network code can reuse them instead of
 * allocating. Create takes a buffer from the pool, or makes a new one when the pool is empty.
 * Discard resets a buffer and returns it, and the is_in_manager flag rejects returning the same
 * buffer twice. DoesNotLeak reports whether every buffer ever made is back in the pool.
 */
using System;
using System.Collections.Generic;

namespace pelvodex.Network.MultiPlayer
{
    class BufferObject
    {
        public const int BufferSize = 1024 * 8;

        public byte[] Buffer { get; private set; }
        /// <summary>
        /// Number of meaningful bytes in Buffer. Reset sets it to 0 but leaves the bytes themselves
        /// untouched.
        /// </summary>
        public int AvailableSize = 0;
        public object UserData = null;

        private bool is_in_manager = true;
        
        private class BufferObjectManager
        {
            private static ThreadSafeQueue<BufferObject> buffers = null;

            private static int generatedBufferCount = 0;

            static BufferObjectManager()
            {
                buffers = new ThreadSafeQueue<BufferObject>();
                // Four buffers are created and counted up front, so DoesNotLeak starts out true.
                for (int i = 0; i < 4; i++)
                {
                    generatedBufferCount++;
                    buffers.Enqueue(new BufferObject());
                }
            }

            public static bool DoesNotLeak()
            {
                return generatedBufferCount == buffers.Count;
            }

            public static BufferObject Pop()
            {
                BufferObject returnValue = buffers.TryDequeue();
                if (returnValue != null)
                {
                    returnValue.Reset();
                }
                else
                {
                    // Interlocked because Pop can run on several threads at once. The count must
                    // match the queue length once every buffer has come back.
                    System.Threading.Interlocked.Increment(ref generatedBufferCount);
                    returnValue = new BufferObject();
                }
                returnValue.is_in_manager = false;
                return returnValue;
            }

            public static void Push(BufferObject buffer)
            {
                if (buffer == null)
                {
                    throw new Exception();
                }

                // Without this check, a buffer already in the pool would be queued twice and
                // handed to two users.
                if (buffer.is_in_manager)
                {
                    throw new Exception();
                }

                buffer.is_in_manager = true;
                buffers.Enqueue(buffer);
            }
        }

        private BufferObject()
        {
            Buffer = new byte[BufferSize];
        }

        /// <summary>
        /// 新規にバッファを生成し、マネージャがプッシュしていくれる
        /// </summary>
        /// <returns></returns>
        public static BufferObject Create()
        {
            return BufferObjectManager.Pop();
        }

        /// <summary>
        /// あるバッファをコピーして、新規にバッファを生成し、マネージャがプッシュしていくれる
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static BufferObject Create(BufferObject buffer)
        {
            if (buffer == null) return null;
            BufferObject copy = BufferObjectManager.Pop();
            // All 8192 bytes are copied, not just AvailableSize bytes. UserData is the same
            // reference, not a copy of the object.
            buffer.Buffer.CopyTo(copy.Buffer, 0);
            copy.AvailableSize = buffer.AvailableSize;
            copy.UserData = buffer.UserData;
            return copy;
        }

        /// <summary>
        /// バッファを消去し、マネージャにプッシュする処理
        /// ※消去したあとに使用すると挙動がおかしくなる
        /// </summary>
        public void Discard()
        {
            Reset();
            BufferObjectManager.Push(this);
        }

        /// <summary>
        /// バッファの各データをリセットする
        /// </summary>
        public void Reset()
        {
            AvailableSize = 0;
            UserData = null;
        }

        internal static bool DoesNotLeak()
        {
            return BufferObjectManager.DoesNotLeak();
        }
    }
}
