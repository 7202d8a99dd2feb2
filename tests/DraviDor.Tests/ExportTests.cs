using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using LanvoNor.NewExporting;
using Xunit;

namespace DraviDor.Tests
{
    public class ExportTests
    {
        private static string Id(byte[] bytes, int at)
        {
            return Encoding.ASCII.GetString(bytes, at, 4);
        }

        // The uncompressed AVI export's file: what the export encoder writes for each frame, read back.
        [Fact]
        public void AviFileHoldsEachFramesPictureAndAudio()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".avi");
            var writer = new AviWriter(file, 6, 4, 25, 44100, 2, 16);
            // 7056 bytes is one frame of audio: 44100 / 25 = 1764 samples, times 2 channels, times
            // 2 bytes.
            var audio = new NewMediaBuffer { numBytes = 7056, data = new byte[7056] };
            var audioWritten = new List<byte>();
            var colors = new[] { Color.Red, Color.Lime, Color.Blue };
            for (int n = 0; n < colors.Length; n++)
            {
                using (var frame = new Bitmap(6, 4, PixelFormat.Format24bppRgb))
                {
                    using (var g = Graphics.FromImage(frame))
                        g.Clear(colors[n]);
                    frame.SetPixel(0, 0, Color.White);
                    for (int i = 0; i < audio.numBytes; i++)
                        audio.data[i] = (byte)(n * 50 + i);
                    writer.WriteFrame(audio, frame);
                    audioWritten.AddRange(audio.data);
                }
            }
            writer.Close();
            byte[] bytes = File.ReadAllBytes(file);
            File.Delete(file);

            Assert.Equal("RIFF", Id(bytes, 0));
            Assert.Equal(bytes.Length - 8, BitConverter.ToInt32(bytes, 4));
            // The main header comes first in hdrl, then the video stream's header.
            Assert.Equal("avih", Id(bytes, 24));
            // The main header gives microseconds per frame: 1,000,000 / 25 = 40000. After it come
            // total frames (48), width (64) and height (68).
            Assert.Equal(40000, BitConverter.ToInt32(bytes, 32));
            Assert.Equal(3, BitConverter.ToInt32(bytes, 48));
            Assert.Equal(6, BitConverter.ToInt32(bytes, 64));
            Assert.Equal(4, BitConverter.ToInt32(bytes, 68));
            // The stream header's type starts at 108, after the 56-byte avih and the strl list's
            // headers. Scale is at 128, rate at 132 and length at 140.
            Assert.Equal("vids", Id(bytes, 108));
            Assert.Equal(25.0, (double)BitConverter.ToInt32(bytes, 132) / BitConverter.ToInt32(bytes, 128));
            Assert.Equal(3, BitConverter.ToInt32(bytes, 140));

            int movi = -1, idx1 = -1, idx1Size = 0;
            // This walks the top-level chunks after the 12-byte RIFF header, skipping each chunk's
            // 8-byte header plus its size.
            for (int at = 12; at < bytes.Length; at += 8 + BitConverter.ToInt32(bytes, at + 4))
            {
                if (Id(bytes, at) == "LIST" && Id(bytes, at + 8) == "movi")
                    movi = at + 8;
                if (Id(bytes, at) == "idx1")
                {
                    idx1 = at + 8;
                    idx1Size = BitConverter.ToInt32(bytes, at + 4);
                }
            }
            // Each idx1 entry is 16 bytes: id, flags, offset and size.
            var chunks = Enumerable.Range(0, idx1Size / 16).Select(e => new
            {
                id = Id(bytes, idx1 + e * 16),
                data = bytes.Skip(movi + BitConverter.ToInt32(bytes, idx1 + e * 16 + 8) + 8).Take(BitConverter.ToInt32(bytes, idx1 + e * 16 + 12)).ToArray(),
            }).ToList();

            // Stream 00 is video and 01 is audio; each frame's audio chunk comes before its
            // picture.
            Assert.Equal(new[] { "01wb", "00db", "01wb", "00db", "01wb", "00db" }, chunks.Select(x => x.id));
            Assert.Equal(audioWritten, chunks.Where(x => x.id == "01wb").SelectMany(x => x.data));
            // Rows of 20 bytes (6 pixels of BGR, padded), bottom row first.
            var lastFrame = chunks.Last().data;
            Assert.Equal(new byte[] { 255, 0, 0 }, lastFrame.Skip(2 * 20 + 3 * 3).Take(3));
            // The fourth stored row is the picture's top row, so it alone starts with the white
            // pixel set at (0, 0).
            Assert.Equal(new byte[] { 255, 255, 255 }, lastFrame.Skip(3 * 20).Take(3));
        }

        // Sharing to a folder that does not exist: the share ends with the save's error, not as saved.
        [Fact]
        public void ShareThatCannotWriteThePackageEndsWithTheError()
        {
            var zip = new Ionic.Zip.ZipFile();
            zip.AddEntry("project.xml", "<project/>");
            // The folder named by a fresh Guid is never created, so writing the package must fail.
            var future = new DraviDor.Model.ShareProgressFuture(zip, Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "a.ica2project"));

            Assert.True(System.Threading.SpinWait.SpinUntil(() => future.Completed, 10000));
            Assert.NotNull(future.Error);
        }
    }
}
