/*
 * Holds output file name, frame rate and frame size for one export.
 */
namespace LanvoNor.NewExporting
{
	public struct NewEncoderSettings
	{
		public string OutputFileName { get; set; }
		public int Fps { get; set; }
		public int Height { get; set; }
		public int Width { get; set; }
	}
}
