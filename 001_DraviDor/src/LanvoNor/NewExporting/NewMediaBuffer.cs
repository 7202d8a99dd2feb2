/*
 * Byte array and byte count for one audio sample write.
 */
namespace LanvoNor.NewExporting
{
	public class NewMediaBuffer
	{
		public byte[] data;
		public int numBytes;
	}
}
