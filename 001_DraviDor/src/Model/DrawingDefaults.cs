/*
 * Provides a default length constant and two template objects with default styling. Paths get a
 * black one-unit outline and a white fill; text gets no outline, a white line color and a black
 * fill. The static constructor fills both before either is first used.
 */
using System.Windows;
using System.Windows.Media;

namespace DraviDor.Model
{
	public static class DrawingDefaults
	{
		public const int DefaultLength = 12;
		
        /// <summary>
        /// readonly fixes only the references; the objects and their values stay mutable and are
        /// shared by every reader.
        /// </summary>
        public static readonly PathObject DefaultTemplateObject;
        public static readonly TextObject DefaultTemplateTextObject;
        
        static DrawingDefaults()
        {
        	DefaultTemplateObject = new PathObject();
        	DefaultTemplateObject.HasLine.Current = true;
			DefaultTemplateObject.LineWidth.Current = 1;
        	DefaultTemplateObject.LineColor.Current = Colors.Black;
        	DefaultTemplateObject.FillType.Current = FillType.Color;
        	DefaultTemplateObject.FillColor.Current = Colors.White;
        	
        	DefaultTemplateTextObject = new TextObject();
        	DefaultTemplateTextObject.HasLine.Current = false;
			DefaultTemplateTextObject.LineWidth.Current = 1;
        	DefaultTemplateTextObject.LineColor.Current = Colors.White;
        	DefaultTemplateTextObject.FillType.Current = FillType.Color;
        	DefaultTemplateTextObject.FillColor.Current = Colors.Black;
        }
	}
}
