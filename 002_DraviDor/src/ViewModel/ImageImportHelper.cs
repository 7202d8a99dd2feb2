/*
 * Lets the user pick an image file and imports it into the project as a drawing resource. Returns
 * a rectangle path object filled with that image and drawn without a line, or null when the dialog
 * is cancelled.
 */
namespace DraviDor.ViewModel
{
    public static class ImageImportHelper
    {
        public static Model.DrawingObject ImportImage(Model.Project project)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = XamlTranslate.TranslationManager.TranslateString("CaptureImageFiles") +
                "|*.bmp;*.jpg;*.jpeg;*.png;*.tif;*.tiff";
            dialog.FilterIndex = 1;
            if (dialog.ShowDialog() == true) {
                // The import happens only after a file is chosen, so a cancelled dialog leaves the
                // project unchanged.
                var resource = project.ImportDrawingImage(dialog.FileName);
                
                var obj = Model.PathObject.CreateRectangle();
				obj.KeyFrames.Add(0, new Model.DrawingKeyFrame(
                    new System.Windows.Vector(-0.67, -0.5),
                    new System.Windows.Vector(1.33, 1),
                    0, 0));
                obj.ImageResource.Current = resource;
				obj.FillType.Current = Model.FillType.Image;
				obj.HasLine.Current = false;

				return obj;
			}
			return null;
		}
	}
}
