using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace LanvoNor.NewExporting
{
	/// <summary>
	/// Writes a plain RIFF AVI file: stream 0 is uncompressed 24-bit video (BI_RGB, rows bottom-up),
	/// stream 1 is PCM audio, each frame's audio chunk stands just before its video chunk, and an
	/// idx1 index closes the file. Frame counts and sizes in the headers are filled in by Close.
	/// </summary>
	public class AviWriter
	{
		// The RIFF size field has 32 bits, and most readers take it as signed.
		const long MaxFileSize = int.MaxValue;
		const int AVIF_HASINDEX = 0x10;
		const int AVIF_ISINTERLEAVED = 0x100;
		const int AVIIF_KEYFRAME = 0x10;

		readonly FileStream file;
		readonly BinaryWriter output;
		readonly int width;
		readonly int height;
		readonly int stride;
		readonly int blockAlign;
		readonly byte[] frameData;
		readonly MemoryStream index = new MemoryStream();
		readonly BinaryWriter indexOutput;

		long riffSizeAt, totalFramesAt, videoLengthAt, audioLengthAt, moviSizeAt, moviStart;
		int frames;
		long audioBytes;

		public AviWriter(string fileName, int width, int height, int fps, int samplesPerSec, int numChannels, int bitsPerSample)
		{
			this.width = width;
			this.height = height;
			// DIB rows are padded to whole 32-bit words, as GDI's 24-bit rows are.
			stride = (width * 3 + 3) / 4 * 4;
			blockAlign = numChannels * bitsPerSample / 8;
			frameData = new byte[stride * height];

			file = new FileStream(fileName, FileMode.Create, FileAccess.Write);
			output = new BinaryWriter(file);
			indexOutput = new BinaryWriter(index);

			riffSizeAt = BeginChunk("RIFF");
			output.Write(Encoding.ASCII.GetBytes("AVI "));
			long hdrlAt = BeginChunk("LIST");
			output.Write(Encoding.ASCII.GetBytes("hdrl"));

			long avihAt = BeginChunk("avih");
			output.Write(1000000 / fps);									// microseconds per frame
			output.Write(frameData.Length * fps + samplesPerSec * blockAlign);	// bytes per second
			output.Write(0);
			output.Write(AVIF_HASINDEX | AVIF_ISINTERLEAVED);
			totalFramesAt = file.Position;
			output.Write(0);
			output.Write(0);
			output.Write(2);												// streams
			output.Write(frameData.Length);
			output.Write(width);
			output.Write(height);
			output.Write(new byte[16]);
			EndChunk(avihAt);

			videoLengthAt = WriteStreamList("vids", "DIB ", 1, fps, frameData.Length, 0, () =>
			{
				output.Write(40);
				output.Write(width);
				output.Write(height);										// positive: bottom-up rows
				output.Write((short)1);
				output.Write((short)24);
				output.Write(0);											// BI_RGB
				output.Write(frameData.Length);
				output.Write(new byte[16]);
			});
			audioLengthAt = WriteStreamList("auds", "\0\0\0\0", blockAlign, samplesPerSec * blockAlign, 0, blockAlign, () =>
			{
				output.Write((short)1);										// WAVE_FORMAT_PCM
				output.Write((short)numChannels);
				output.Write(samplesPerSec);
				output.Write(samplesPerSec * blockAlign);
				output.Write((short)blockAlign);
				output.Write((short)bitsPerSample);
			});
			EndChunk(hdrlAt);

			moviSizeAt = BeginChunk("LIST");
			moviStart = file.Position;
			output.Write(Encoding.ASCII.GetBytes("movi"));
		}

		/// <summary>
		/// Returns where the stream header's length is, for Close to fill in.
		/// </summary>
		long WriteStreamList(string type, string handler, int scale, int rate, int bufferSize, int sampleSize, Action writeFormat)
		{
			long strlAt = BeginChunk("LIST");
			output.Write(Encoding.ASCII.GetBytes("strl"));
			long strhAt = BeginChunk("strh");
			output.Write(Encoding.ASCII.GetBytes(type));
			output.Write(Encoding.ASCII.GetBytes(handler));
			output.Write(0);												// flags
			output.Write(0);												// priority and language
			output.Write(0);												// initial frames
			output.Write(scale);
			output.Write(rate);
			output.Write(0);												// start
			long lengthAt = file.Position;
			output.Write(0);
			output.Write(bufferSize);
			output.Write(-1);												// quality
			output.Write(sampleSize);
			output.Write((short)0);
			output.Write((short)0);
			output.Write((short)(type == "vids" ? width : 0));
			output.Write((short)(type == "vids" ? height : 0));
			EndChunk(strhAt);
			long strfAt = BeginChunk("strf");
			writeFormat();
			EndChunk(strfAt);
			EndChunk(strlAt);
			return lengthAt;
		}

		/// <summary>
		/// Writes the first numBytes of the audio, then the 24-bit frame. A frame that would take
		/// the file past the RIFF size limit throws an IOException and is not written.
		/// </summary>
		public void WriteFrame(NewMediaBuffer audio, Bitmap video)
		{
			// Both chunks, their two index entries and the index header.
			if (file.Position + 8 + audio.numBytes + 8 + frameData.Length + index.Length + 2 * 16 + 8 > MaxFileSize)
				throw new IOException("The AVI file would pass the RIFF size limit of " + MaxFileSize + " bytes.");

			WriteDataChunk("01wb", audio.data, audio.numBytes);
			audioBytes += audio.numBytes;

			var lockData = video.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
			for (int row = 0; row < height; row++)
			{
				Marshal.Copy(lockData.Scan0 + row * lockData.Stride, frameData, (height - 1 - row) * stride, width * 3);
			}
			video.UnlockBits(lockData);
			WriteDataChunk("00db", frameData, frameData.Length);
			frames++;
		}

		void WriteDataChunk(string id, byte[] data, int count)
		{
			indexOutput.Write(Encoding.ASCII.GetBytes(id));
			indexOutput.Write(AVIIF_KEYFRAME);
			indexOutput.Write((int)(file.Position - moviStart));
			indexOutput.Write(count);

			long chunkAt = BeginChunk(id);
			output.Write(data, 0, count);
			EndChunk(chunkAt);
		}

		/// <summary>
		/// Writes the index, fills in the sizes and counts, and closes the file.
		/// </summary>
		public void Close()
		{
			EndChunk(moviSizeAt);
			long idx1At = BeginChunk("idx1");
			index.WriteTo(file);
			EndChunk(idx1At);
			EndChunk(riffSizeAt);

			file.Position = totalFramesAt;
			output.Write(frames);
			file.Position = videoLengthAt;
			output.Write(frames);
			file.Position = audioLengthAt;
			output.Write((int)(audioBytes / blockAlign));
			output.Close();
		}

		/// <summary>
		/// Writes the id and a size to be filled in by EndChunk; returns where the size is.
		/// </summary>
		long BeginChunk(string id)
		{
			output.Write(Encoding.ASCII.GetBytes(id));
			long sizeAt = file.Position;
			output.Write(0);
			return sizeAt;
		}

		void EndChunk(long sizeAt)
		{
			output.Flush();
			long end = file.Position;
			file.Position = sizeAt;
			output.Write((int)(end - sizeAt - 4));
			output.Flush();
			file.Position = end;
			// Chunks are padded to an even size.
			if ((end - sizeAt) % 2 == 1)
				output.Write((byte)0);
		}
	}
}
