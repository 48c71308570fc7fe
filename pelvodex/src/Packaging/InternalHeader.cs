/*
 * Describes one entry of a packed archive: the byte length of its name, its data size, its offset
 * and the name itself. A header is either read from a stream or built from values. ToByteArray
 * writes the fields in the same order the reading constructor expects them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace pelvodex.Packaging
{
	internal class InternalHeader
	{

		private uint headerSize;
		public uint HeaderSize
		{
			get { return this.headerSize; }
			private set { this.headerSize = value; }
		}

		private uint size;
		public uint Size
		{
			get { return this.size; }
			private set { this.size = value; }
		}

		private uint offset;
		public uint Offset
		{
			get { return this.offset; }
			// Offset alone can be changed after construction, from inside the assembly; the other
			// fields are fixed once built.
			internal set { this.offset = value; }
		}

		private string fileName;
		public string FileName
		{
			get { return this.fileName; }
			private set { this.fileName = value; }
		}

		private uint fileNameLength;
		public uint FileNameLength
		{
			get { return this.fileNameLength; }
			private set { this.fileNameLength = value; }
		}

		/// <summary>
		/// バイナリストリームからヘッダーを構築する
		/// </summary>
		public InternalHeader(BinaryReader reader)
		{
			// The three 4-byte fields come first and the name bytes follow, which is why
			// HeaderSize is 12 plus the name's UTF-8 byte count.
			this.FileNameLength = reader.ReadUInt32();
			this.Size = reader.ReadUInt32();
			this.Offset = reader.ReadUInt32();
			this.FileName = Encoding.UTF8.GetString(reader.ReadBytes((int)this.FileNameLength));
			this.HeaderSize = 12 + this.FileNameLength;
		}

		/// <summary>
		/// ファイルサイズ、ファイル名から内部ヘッダーを構築する
		/// </summary>
		public InternalHeader(uint size, uint offset, string fileName)
		{
			this.Size = size;
			this.Offset = offset;
			// The stored and later written name is lowercased; for example "Data/A.png" becomes
			// "data/a.png", 10 bytes, giving HeaderSize 22. The length is that of the lowercased name.
			this.FileName = fileName.ToLower();
			this.FileNameLength = (uint)Encoding.UTF8.GetByteCount(this.FileName);
			this.HeaderSize = 12 + this.FileNameLength;
		}

		/// <summary>
		/// ファイルにそのまま書き込めるByte配列を生成
		/// </summary>
		public byte[] ToByteArray()
		{
			List<byte> headerBuffer = new List<byte>((int)this.HeaderSize);
			headerBuffer.AddRange(BitConverter.GetBytes(this.FileNameLength));
			headerBuffer.AddRange(BitConverter.GetBytes(this.Size));
			headerBuffer.AddRange(BitConverter.GetBytes(this.Offset));
			headerBuffer.AddRange(Encoding.UTF8.GetBytes(this.FileName));
			return headerBuffer.ToArray();
		}
	}
}
