/*
 * Picks a stream configuration for the audio track from the formats the Windows Media codecs
 * offer. FindAudioCodec walks every format of every audio codec through WithCodecFormats. In
 * enumeration order, it remembers the first format seen and the first whose WAVEFORMATEX matches
 * the requested rate, channels and bit depth exactly. The match wins, otherwise the first format
 * is used, and the chosen config is numbered and named "audio". With no formats at all the result
 * is null.
 */
using System;
using System.Text;
using WindowsMediaLib;
using WindowsMediaLib.Defs;
using System.Runtime.InteropServices;

namespace LanvoNor.NewExporting
{
	public static class WmvAudioConfig
	{
		public static IWMStreamConfig FindAudioCodec(IWMProfileManager profileManager, int streamNum, int samplesPerSec, int numChannels, int bitsPerSample)
		{
			var codecInfo = (IWMCodecInfo3) profileManager;

			IWMStreamConfig firstCodec = null;
			IWMStreamConfig matchingCodec = null;

			WithCodecFormats(codecInfo, (IWMStreamConfig config) =>
			{
				if (firstCodec == null)
				{
					firstCodec = config;
				}

				if (matchingCodec == null)
				{
					if (AcceptFormat(config, samplesPerSec, numChannels, bitsPerSample))
					{
						matchingCodec = config;
					}
				}
			});

			// Asking for 44100 Hz, 2 channels and 16 bits returns the first format with exactly
			// those values, or else the first format listed.
			var result = matchingCodec != null ? matchingCodec : firstCodec;
			if (result != null)
			{
				result.SetStreamNumber((short)streamNum);
				result.SetConnectionName("audio");
			}
			return result;
		}

		private static bool AcceptFormat(IWMStreamConfig config, int samplesPerSec, int numChannels, int bitsPerSample)
		{
			var mt = GetMediaType(config);

			try
			{
				// Formats not described by a WAVEFORMATEX cannot be compared, so they are
				// rejected, and the finally block still frees the media type.
				if (mt.formatType != FormatType.WaveEx)
				{
					return false;
				}

				var waveFormat = new WaveFormatEx();
				Marshal.PtrToStructure(mt.formatPtr, waveFormat);

				return waveFormat.nSamplesPerSec == samplesPerSec
					&& waveFormat.nChannels == numChannels
					&& waveFormat.wBitsPerSample == bitsPerSample;
			}
			finally
			{
				WMUtils.FreeWMMediaType(mt);
			}
		}

		static AMMediaType GetMediaType(IWMStreamConfig config)
		{
			var mediaProps = (IWMMediaProps)config;
			int size = 0;
			// The first call, with a null media type, only reports the size needed, which the
			// second call then fills.
			mediaProps.GetMediaType(null, ref size);
			AMMediaType mt = new AMMediaType();
			mt.formatSize = size;
			mediaProps.GetMediaType(mt, ref size);
			return mt;
		}

		static void WithCodecFormats(IWMCodecInfo3 codecInfo, Action<IWMStreamConfig> action)
		{
			int audioCodecCount = 0;
			codecInfo.GetCodecInfoCount(MediaType.Audio, out audioCodecCount);

			for (int i = 0; i < audioCodecCount; i++)
			{
				try
				{
					/*	Since variable bitrate compression is only used for 1-pass, if you reserve the first codec info for
						for the now discared 2-pass option, it will be skipped later on.
					*/
					byte[] bytes = BitConverter.GetBytes(0);
					// Before codec i's formats are listed, variable bitrate is turned off and one
					// pass is requested; a codec that refuses these settings is still listed with
					// its defaults.
					codecInfo.SetCodecEnumerationSetting(MediaType.Audio, i, "_VBRENABLED", AttrDataType.BOOL, bytes, bytes.Length);

					bytes = BitConverter.GetBytes(1);
					codecInfo.SetCodecEnumerationSetting(MediaType.Audio, i, "_PASSESUSED", AttrDataType.DWORD, bytes, bytes.Length);
				}
				catch { }
				int count = 0;
				codecInfo.GetCodecFormatCount(MediaType.Audio, i, out count);
				for (int j = 0; j < count; j++)
				{
					IWMStreamConfig streamConfig;
					codecInfo.GetCodecFormat(MediaType.Audio, i, j, out streamConfig);
					action(streamConfig);
				}
			}
		}

	}
}
