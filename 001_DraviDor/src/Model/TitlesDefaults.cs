using System.Windows.Media;

namespace DraviDor.Model
{
	public static class TitlesDefaults
	{
		public const string DefaultFontFamily = "Arial";
		public static readonly Color DefaultTextColor = Colors.White;
	}
}
