/*
 * Drives a Windows Media writer that encodes uncompressed RGB frames and PCM audio into a file.
 * CreateEncoder builds a profile with a video stream and an optional audio stream, then creates
 * the writer. It declares input 0 as RGB video and input 1 as PCM audio, and returns a
 * WmvEncoderState that every later call shares. Callers then call Begin, WriteSample for each
 * audio or video sample, End and Dispose in that order, as NewVideoEncoder does.
 */
using System;
using WindowsMediaLib;
using WindowsMediaLib.Defs;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Drawing;

namespace LanvoNor.NewExporting
{
	/// <summary>
	/// Holds the writer and its advanced interface, both cast from one COM object; Dispose releases
	/// both.
	/// </summary>
	public class WmvEncoderState
	{
		public IWMWriter writer;
		public IWMWriterAdvanced writerAdvanced;
	}

	public static class WmvEncoding
	{
		const long TicksPerMs = TimeSpan.TicksPerMillisecond;

		private const int WMV2FourCC = 0x32564D57;
		/// <summary>
		/// Format tag for uncompressed PCM in the audio WAVEFORMATEX.
		/// </summary>
		private const int WAVE_FORMAT_PCM = 0x0001;

		public static WmvEncoderState CreateEncoder(string outputFile, int width, int height, int fps, PixelFormat pixelFormat, bool hasAudio, int samplesPerSec, int numChannels, int bitsPerSample, int audioBufferSize)
		{
			WmvEncoderState state = new WmvEncoderState();

			IWMProfileManager profileManager;
			WMUtils.WMCreateProfileManager(out profileManager);

			IWMProfile profile = CreateProfile(profileManager, width, height, fps, hasAudio, samplesPerSec, numChannels, bitsPerSample);

			WMUtils.WMCreateWriter(IntPtr.Zero, out state.writer);
			state.writerAdvanced = (IWMWriterAdvanced)state.writer;
			state.writer.SetProfile(profile);
			state.writer.SetOutputFilename(outputFile);
			state.writerAdvanced.SetLiveSource(false);

			#region audio
			if (hasAudio)
			{
				const int audioInputNumber = 1;

				// With 16 bits and 2 channels, one sample frame is 32 bits, so nBlockAlign is 4
				// bytes and at 44100 Hz the average rate is 176400 bytes per second.
				int blockAlignBits = bitsPerSample * numChannels;
				int bytesPerSec = blockAlignBits * samplesPerSec / 8;					// bytes per second
				
				WaveFormatEx audioFormat = new WaveFormatEx();
				audioFormat.cbSize = 0;
				audioFormat.nBlockAlign = (short)(blockAlignBits / 8);
				audioFormat.nAvgBytesPerSec = bytesPerSec;
				audioFormat.nChannels = (short)numChannels;
				audioFormat.nSamplesPerSec = samplesPerSec;
				audioFormat.wBitsPerSample = (short)bitsPerSample;
				audioFormat.wFormatTag = WAVE_FORMAT_PCM;

				AMMediaType audioMediaType = new AMMediaType();
				audioMediaType.majorType = MediaType.Audio;
				audioMediaType.subType = MediaSubType.PCM;
				audioMediaType.fixedSizeSamples = true;
				audioMediaType.temporalCompression = false;
				audioMediaType.sampleSize = audioFormat.nBlockAlign;
				audioMediaType.formatType = FormatType.WaveEx;
				audioMediaType.unkPtr = IntPtr.Zero;
				audioMediaType.formatSize = Marshal.SizeOf(typeof(WaveFormatEx)) + audioFormat.cbSize;

				IWMInputMediaProps audioInputProps;
				state.writer.GetInputProps(audioInputNumber, out audioInputProps);

				// The format block is pinned only while SetMediaType reads it; formatPtr is
				// cleared after the free so the media type keeps no pointer to unpinned memory.
				GCHandle audioHandle = GCHandle.Alloc(audioFormat, GCHandleType.Pinned);
				try
				{
					audioMediaType.formatPtr = audioHandle.AddrOfPinnedObject();
					audioInputProps.SetMediaType(audioMediaType);
				}
				finally
				{
					audioHandle.Free();
					audioMediaType.formatPtr = IntPtr.Zero;
				}
				state.writer.SetInputProps(audioInputNumber, audioInputProps);
			}
			#endregion

			const int videoInputNumber = 0;

			IWMInputMediaProps inputProps;
			state.writer.GetInputProps(videoInputNumber, out inputProps);

			var mediaType = new AMMediaType();

			#region mediatype
			var videoInfo = new VideoInfoHeader();
			videoInfo.BmiHeader.Size = Marshal.SizeOf(typeof(BitmapInfoHeader));
			videoInfo.BmiHeader.Width = width;
			// A negative height declares a top-down bitmap, where the first row in memory is the
			// top of the image.
			videoInfo.BmiHeader.Height = -height;
			videoInfo.BmiHeader.Planes = 1;
			videoInfo.BmiHeader.Compression = 0;
			videoInfo.BmiHeader.ImageSize = 0;
			videoInfo.BmiHeader.XPelsPerMeter = 0;
			videoInfo.BmiHeader.YPelsPerMeter = 0;
			videoInfo.BmiHeader.ClrUsed = 0;
			videoInfo.BmiHeader.ClrImportant = 0;

			// Only these three pixel formats map to an uncompressed input subtype; any other
			// format throws before the video input is set.
			switch (pixelFormat)
			{
				case PixelFormat.Format32bppRgb:
					mediaType.subType = MediaSubType.RGB32;
					videoInfo.BmiHeader.BitCount = 32;
					break;
				case PixelFormat.Format24bppRgb:
					mediaType.subType = MediaSubType.RGB24;
					videoInfo.BmiHeader.BitCount = 24;
					break;
				case PixelFormat.Format16bppRgb555:
					mediaType.subType = MediaSubType.RGB555;
					videoInfo.BmiHeader.BitCount = 16;
					break;
				default:
					throw new Exception("Unrecognized Pixelformat in bitmap");
			}

			videoInfo.SrcRect = new Rectangle(0, 0, width, height);
			videoInfo.TargetRect = videoInfo.SrcRect;
			videoInfo.BmiHeader.ImageSize = width * height * videoInfo.BmiHeader.BitCount / 8;
			videoInfo.BitRate = videoInfo.BmiHeader.ImageSize * fps;
			videoInfo.BitErrorRate = 0;
			// Time per frame is in 100 ns ticks with integer division, so 30 fps gives 333333.
			videoInfo.AvgTimePerFrame = TimeSpan.TicksPerSecond / fps;

			mediaType.majorType = MediaType.Video;
			mediaType.fixedSizeSamples = true;
			mediaType.temporalCompression = false;
			mediaType.sampleSize = videoInfo.BmiHeader.ImageSize;
			mediaType.formatType = FormatType.VideoInfo;
			mediaType.unkPtr = IntPtr.Zero;
			mediaType.formatSize = Marshal.SizeOf(typeof(VideoInfoHeader));

			GCHandle mtVidHandle = GCHandle.Alloc(videoInfo, GCHandleType.Pinned);
			try
			{
				mediaType.formatPtr = mtVidHandle.AddrOfPinnedObject();
				inputProps.SetMediaType(mediaType);
			}
			finally
			{
				mtVidHandle.Free();
				mediaType.formatPtr = IntPtr.Zero;
			}
			#endregion

			// The audio input props were set back above, with their own media type.
			state.writer.SetInputProps(videoInputNumber, inputProps);

			return state;
		}
		
		public static void Begin(WmvEncoderState state)
		{
			state.writer.BeginWriting();
		}

		public static void End(WmvEncoderState state)
		{
			state.writer.EndWriting();
		}

		public static void Dispose(WmvEncoderState state)
		{
			Marshal.ReleaseComObject(state.writerAdvanced);
			Marshal.ReleaseComObject(state.writer);
		}

		/// <summary>
		/// Allocates a writer buffer of sampleSize bytes, lets fillBuffer copy data to its address,
		/// marks the full length as used and writes it to the given input at timeStamp in 100 ns
		/// units. fillBuffer must not write more than sampleSize bytes. The buffer is released even
		/// when writing fails.
		/// </summary>
		public static void WriteSample(WmvEncoderState state, int stream, long timeStamp, int sampleSize, bool cleanPoint, Action<IntPtr> fillBuffer)
		{
			INSSBuffer buffer;

			state.writer.AllocateSample(sampleSize, out buffer);

			try
			{
				IntPtr bufferPtr;
				buffer.GetBuffer(out bufferPtr);

				fillBuffer(bufferPtr);

				buffer.SetLength(sampleSize);

				TryNTimes(3, () =>
				{
					state.writer.WriteSample(stream, timeStamp, cleanPoint ? SampleFlag.CleanPoint : SampleFlag.None, buffer);
				});
			}
			finally
			{
				if (buffer != null)
				{
					Marshal.ReleaseComObject(buffer);
					buffer = null;
				}
			}
		}

		/// <summary>
		/// Runs action until it returns without throwing, counting attempts, and rethrows the last
		/// exception once maxTries attempts have failed. With maxTries 3, three failures in a row
		/// throw, while a success on the second attempt returns normally; a maxTries of 0 or 1
		/// allows a single attempt.
		/// </summary>
		private static void TryNTimes(int maxTries, Action action)
		{
			int tries = 0;

			while (true)
			{
				try
				{
					tries++;
					action();
				}
				catch
				{
					if (tries >= maxTries)
						throw; // seriously hope this is the only way to rethrow preserving stack trace... :(

					continue;
				}
				return;
			}
		}
		
		public static IWMProfile CreateProfile(IWMProfileManager profileManager, int width, int height, int fps, bool hasAudio, int samplesPerSec, int numChannels, int bitsPerSample)
		{
			var codecInfo = (IWMCodecInfo3)profileManager;
			IWMProfile profile;
			profileManager.CreateEmptyProfile(WMVersion.V9_0, out profile);

			{
				// Video is profile stream 1, with a 24,000,000 bit rate and a frame time of
				// 10,000,000 / fps ticks, or 333,333 at 30 fps; audio, when present, becomes
				// stream 2.
				IWMStreamConfig streamConfig = WmvVideoConfig.FindVideoCodec(profileManager, 1, width, height, 24000000, (int)(10000000.0 / fps));
				profile.AddStream(streamConfig);
			}

			if (hasAudio)
			{
				IWMStreamConfig streamConfig = WmvAudioConfig.FindAudioCodec(
					profileManager, 2, samplesPerSec, numChannels, bitsPerSample);

				profile.AddStream(streamConfig);
			}

			return profile;
		}
	}
}
