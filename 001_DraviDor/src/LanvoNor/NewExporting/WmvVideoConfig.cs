using System;
using System.Text;
using WindowsMediaLib;
using WindowsMediaLib.Defs;
using System.Runtime.InteropServices;

namespace LanvoNor.NewExporting
{
	/// <summary>
	/// Picks a WVC1 video format and configures it for the given size, bitrate and frame time.
	/// </summary>
	public static class WmvVideoConfig
	{

		public static IWMStreamConfig FindVideoCodec(IWMProfileManager profileManager, int streamNum, int width, int height, int bitrate, int timePerFrame)
		{
			var codecInfo = (IWMCodecInfo3)profileManager;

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
					if (AcceptFormat(config, width, height, bitrate, timePerFrame))
					{
						matchingCodec = config;
					}
				}
			});

			// Falls back to the first format offered, left unconfigured, when no WVC1 format
			// exists.
			var result = matchingCodec != null ? matchingCodec : firstCodec;
			if (result != null)
			{
				result.SetStreamNumber((short)streamNum);
				result.SetConnectionName("video");
			}
			return result;
		}

		/// <summary>
		/// Configures the config in place as a side effect when it is accepted.
		/// </summary>
		private static bool AcceptFormat(IWMStreamConfig config, int width, int height, int bitrate, int timePerFrame)
		{
			var mt = GetMediaType(config);
			var propVault = (IWMPropertyVault)config;
			var vidProps = (IWMVideoMediaProps)config;

			try
			{
				if (mt.subType != MediaSubType.WVC1)
				{
					return false;
				}

				config.SetBitrate(bitrate);
				// The buffer window is in milliseconds, here 10 seconds.
				config.SetBufferWindow(10000);

				/*	Runtime error reveals that most settings make the codec exit, and this varies by content.
					The safest (slowest, really fat compression) settings seem to be these.
					Anything specifically in one direction in the timeline will be a problem.
					Also, you need both the codec and media props to be set to avoid exiting
					prematurely.*/

				//	This could be done differently per codec.
				byte[] bytes = BitConverter.GetBytes(1);
				propVault.SetProperty("_VBRENABLED", AttrDataType.BOOL, bytes, bytes.Length);

				/*	_VBRQUALITY is a percent value: 0 to 100.
					0 = ignore this setting.
					100 = highest quality possible.
				*/
				propVault.SetProperty("_VBRQUALITY", AttrDataType.DWORD, BitConverter.GetBytes(95), 4);	

				/*	These two minimize buffer size. 
					In this case, they can vary wildly. */
				propVault.SetProperty("_RMAX", AttrDataType.DWORD, BitConverter.GetBytes(0), 4);

				propVault.SetProperty("_BMAX", AttrDataType.DWORD, BitConverter.GetBytes(0), 4);

				//	5,000,000 * 100 ns = 0.5 second max spacing between key frames.
				vidProps.SetMaxKeyFrameSpacing(5000000);

				//	These are quality settings.
				vidProps.SetQuality(95); // not really sure what this one does. Doesn't seem to matter.

				var videoFormat = new VideoInfoHeader();
				Marshal.PtrToStructure(mt.formatPtr, videoFormat);
				videoFormat.SrcRect = new System.Drawing.Rectangle(0, 0, width, height);
				videoFormat.TargetRect = new System.Drawing.Rectangle(0, 0, width, height);
				videoFormat.BitRate = bitrate;
				videoFormat.AvgTimePerFrame = timePerFrame;
				videoFormat.BmiHeader.Width = width;
				// A positive height is used here, unlike the top-down input format.
				videoFormat.BmiHeader.Height = height;

                /*  This is done so Windows won't complain about an image being too large.
                    Windows computes this based on a formula which is incorrect for HD format; 
                    CE computes it correctly. Rather than hack their (correct) formula, just set it to 0
                    so Windows will have to compute it on its own.
                 */
                videoFormat.BmiHeader.ImageSize = 0;

				// The edited header is written back to the codec's format block, then a pinned
				// copy is passed to SetMediaType.
				Marshal.StructureToPtr(videoFormat, mt.formatPtr, true);
				GCHandle mtVidHandle = GCHandle.Alloc(videoFormat, GCHandleType.Pinned);
				try
				{
					mt.formatPtr = mtVidHandle.AddrOfPinnedObject();
					vidProps.SetMediaType(mt);
				}
				finally
				{
					// formatPtr is cleared before freeing so the final FreeWMMediaType does not
					// release the pinned managed object.
					mt.formatPtr = IntPtr.Zero;
					mtVidHandle.Free();
				}

				return true;
			}
			finally
			{
				WMUtils.FreeWMMediaType(mt);
			}
		}

		static AMMediaType GetMediaType(IWMStreamConfig config)
		{
			var mediaProps = (IWMMediaProps) config;

			int size = 0;
			mediaProps.GetMediaType(null, ref size);
			AMMediaType mt = new AMMediaType();
			mt.formatSize = size;

			mediaProps.GetMediaType(mt, ref size);

			return mt;
		}

		static void WithCodecFormats(IWMCodecInfo3 codecInfo, Action<IWMStreamConfig> action)
		{
			int videoCodecCount = 0;
			codecInfo.GetCodecInfoCount(MediaType.Video, out videoCodecCount);

			for (int i = 0; i < videoCodecCount; i++)
			{
				try
				{
					/*	Since variable bitrate compression is only used for 1-pass, if you reserve the first codec info for
						for the now discared 2-pass option, it will be skipped later on.
					*/
					byte[] bytes = BitConverter.GetBytes(1);
					codecInfo.SetCodecEnumerationSetting(MediaType.Video, i, "_VBRENABLED", AttrDataType.BOOL, bytes, bytes.Length);

					bytes = BitConverter.GetBytes(1);
					codecInfo.SetCodecEnumerationSetting(MediaType.Video, i, "_PASSESUSED", AttrDataType.DWORD, bytes, bytes.Length);
				}
				catch { }

				int count = 0;
				codecInfo.GetCodecFormatCount(MediaType.Video, i, out count);
				for (int j = 0; j < count; j++)
				{
					// A format that fails to load or configure is skipped so the search goes on.
					try
					{
						IWMStreamConfig streamConfig;
						codecInfo.GetCodecFormat(MediaType.Video, i, j, out streamConfig);
						action(streamConfig);
					}
					catch (Exception)
					{
						continue;
					}
				}
			}
		}
	}
}
