using System.Windows;
using DraviDor.Imaging;
using DraviDor.Model;
using System.Drawing;

namespace DraviDor.ViewModel
{
    public static class ViewModelHelpers
    {

        /// <summary>
		/// The base render target size;
        /// the actual render size is this size shrinked according to
        /// aspect ratio.
		/// </summary>
		static readonly System.Windows.Size BaseRenderTargetSize = new System.Windows.Size(640, 480);

        /// <summary>
        /// Fits 640x480 to the project's aspect ratio and truncates to whole pixels; a 16:9 project
        /// would get 640x360.
        /// </summary>
        public static System.Drawing.Size GetRenderTargetSize(this Model.Project project)
		{
			var size = BaseRenderTargetSize.ShrinkToAspect(project.AspectRatio.Current.AsSize());
			return new System.Drawing.Size((int)size.Width, (int)size.Height);
		}
    }
}
