/*
 * Packs multiplayer messages into BufferObject byte arrays and unpacks them again. Each message
 * starts with a BufferType as a 4-byte int, followed by fixed int fields. InitializeClient and
 * Data messages then carry a length-prefixed payload, and AvailableSize records how many bytes are
 * meaningful. ResumeData reads the type through GetBufferType and returns an InitializeData, Data
 * or RTTData, throwing on an unknown type or bad sizes. Ints go through BitConverter, so the byte
 * order is the machine's.
 */
using System;

namespace pelvodex.Network.MultiPlayer
{
	/// <summary>
	/// バッファを生成する
	/// </summary>
	internal class BufferController
	{
		/// <summary>
		/// InitializeClientデータを生成する
		/// </summary>
		/// <param name="data">InitializeClientのデータ</param>
		/// <returns>InitializeClientバッファ</returns>
        public static BufferObject CreateInitializeClientBuffer(InitializeData data)
        {
			if (data.Buffer == null) throw new Exception();
			// Limits the payload to 8172 bytes; with the 20-byte header, a full message is 8192
			// bytes.
			if (data.Buffer.Length > 8172) throw new Exception("バッファサイズが大きすぎます。");

            // The header is type, ID, Frame, Delay and length, which is five ints; for example, a
            // 100-byte payload gives 120.
            int availableSize = (sizeof(int) * 4) + (sizeof(int) * 1) + (sizeof(byte) * data.Buffer.Length);

            var buffer = BufferObject.Create();
            int i = 0;
            BitConverter.GetBytes((int)BufferType.InitializeClient).CopyTo(buffer.Buffer, i);
            i += sizeof(int);
            BitConverter.GetBytes(data.ID).CopyTo(buffer.Buffer, i);
            i += sizeof(int);
            BitConverter.GetBytes(data.Frame).CopyTo(buffer.Buffer, i);
            i += sizeof(int);
            BitConverter.GetBytes(data.Delay).CopyTo(buffer.Buffer, i);
            i += sizeof(int);
			BitConverter.GetBytes(data.Buffer.Length).CopyTo(buffer.Buffer, i);
			i += sizeof(int);
			data.Buffer.CopyTo(buffer.Buffer, i);

			buffer.AvailableSize = availableSize;

			return buffer;
        }

		/// <summary>
		/// Dataデータを生成する
		/// </summary>
		/// <param name="data">Dataのデータ</param>
		/// <returns>Dataのバッファ</returns>
        public static BufferObject CreateData(Data data)
        {
			if (data.Buffer == null) throw new Exception();
			if (data.Buffer.Length > 8172) throw new Exception("バッファサイズが大きすぎます。");

			// Type, Frame and length make a 12-byte header. Frame 7 with 3 payload bytes gives
			// AvailableSize 15, with the payload at bytes 12–14.
			int availableSize = (sizeof(int) * 2) + (sizeof(int) * 1) + (sizeof(byte) * data.Buffer.Length);

			var buffer = BufferObject.Create();
			int i = 0;
			BitConverter.GetBytes((int)BufferType.Data).CopyTo(buffer.Buffer, i);
			i += sizeof(int);
			BitConverter.GetBytes(data.Frame).CopyTo(buffer.Buffer, i);
			i += sizeof(int);
			BitConverter.GetBytes(data.Buffer.Length).CopyTo(buffer.Buffer, i);
			i += sizeof(int);
			data.Buffer.CopyTo(buffer.Buffer, i);

			buffer.AvailableSize = availableSize;

			return buffer;
        }

		/// <summary>
		/// RTTデータを生成する
		/// </summary>
		/// <param name="data">RTTのデータ</param>
		/// <returns>RTTのバッファ</returns>
        public static BufferObject Serialize(RTTData data)
        {
            // Holds only the type and the ID, 8 bytes in all; IsReturn picks ReturnRTT or SendRTT
            // as the type code.
            int availableSize = (sizeof(int) * 2);

            var buffer = BufferObject.Create();
            int i = 0;

            // 識別を生成する
            if (data.IsReturn) BitConverter.GetBytes((int)BufferType.ReturnRTT).CopyTo(buffer.Buffer, i);
            else BitConverter.GetBytes((int)BufferType.SendRTT).CopyTo(buffer.Buffer, i);
            i += sizeof(int);

            // IDを生成する
            BitConverter.GetBytes(data.ID).CopyTo(buffer.Buffer, i);
            i += sizeof(int);

            buffer.AvailableSize = availableSize;
            return buffer;
        }

		/// <summary>
		/// バッファタイプを取得する
		/// </summary>
		/// <param name="buffer">バッファ</param>
		/// <returns>タイプ</returns>
        public static BufferType GetBufferType(BufferObject buffer)
        {
            BufferType ret = BufferType.Unknown;
            // A buffer shorter than one int reports Unknown, which ResumeData rejects by falling
            // through to its final throw.
            if (buffer.AvailableSize < sizeof(int)) return ret;

            ret = (BufferType)BitConverter.ToInt32(buffer.Buffer, 0);

            return ret;
        }

		/// <summary>
		/// バッファからデータを復元する
		/// </summary>
		/// <param name="buffer">バッファ</param>
		/// <returns>解析済みデータ</returns>
		public static object ResumeData(BufferObject buffer)
		{
            BufferType type = BufferType.Unknown;

			int i = 0;

			type = GetBufferType(buffer);
			i += sizeof(int);

			if (type == BufferType.InitializeClient)
			{
				InitializeData data = new InitializeData();

				// Checks only the five header ints; the payload length is validated after it is
				// read.
				if (buffer.AvailableSize < sizeof(int) * 5) throw new Exception();

				data.ID = BitConverter.ToInt32(buffer.Buffer, i);
				i += sizeof(int);

				data.Frame = BitConverter.ToInt32(buffer.Buffer, i);
				i += sizeof(int);

				data.Delay = BitConverter.ToInt32(buffer.Buffer, i);
				i += sizeof(int);

				int bufferSize = BitConverter.ToInt32(buffer.Buffer, i);
				i += sizeof(int);

				// The declared length must be non-negative and must fit both in the bytes marked
				// available and in the array itself, so a corrupt length throws instead of copying
				// past the data.
				if (bufferSize < 0 || bufferSize > buffer.AvailableSize - i || bufferSize > buffer.Buffer.Length - i) throw new Exception();

				data.Buffer = new byte[bufferSize];

				Array.Copy(buffer.Buffer, i, data.Buffer, 0, bufferSize);

				return data;
			}
			else if (type == BufferType.Data)
			{
				Data data = new Data();

				if (buffer.AvailableSize < sizeof(int) * 3) throw new Exception();

				data.Frame = BitConverter.ToInt32(buffer.Buffer, i);
				i += sizeof(int);

				int bufferSize = BitConverter.ToInt32(buffer.Buffer, i);
				i += sizeof(int);

				if (bufferSize < 0 || bufferSize > buffer.AvailableSize - i || bufferSize > buffer.Buffer.Length - i) throw new Exception();

				data.Buffer = new byte[bufferSize];

				Array.Copy(buffer.Buffer, i, data.Buffer, 0, bufferSize);

				return data;
			}
            else if (type == BufferType.ReturnRTT)
            {
                RTTData data = new RTTData();
                data.IsReturn = true;

                data.ID = BitConverter.ToInt32(buffer.Buffer, i);
                i += sizeof(int);

                return data;
            }
            else if (type == BufferType.SendRTT)
            {
                RTTData data = new RTTData();
                data.IsReturn = false;

                data.ID = BitConverter.ToInt32(buffer.Buffer, i);
                i += sizeof(int);

                return data;
            }

			// Any other type code, including Unknown, ends here with an exception.
			throw new Exception();
		}
	}
}
