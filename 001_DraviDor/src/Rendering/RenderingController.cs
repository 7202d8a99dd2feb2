/*
 * Declares a class whose only member is an empty parameterless constructor, so its instances carry
 * no state and do no work.
 */
using System.Drawing;
using System.Windows;
using System.Reactive.Linq;
using Drawing2D.GDIRenderer;
using Drawing2D.Direct3DRenderer;
using Drawing2D;
using System.Windows.Media.Animation;
using DraviDor.Model;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Drawing.Imaging;
using DraviDor.ReactiveModel;
using DraviDor.Rendering.TrackRenderers;
using Point = System.Windows.Point;

namespace DraviDor.Rendering
{
    public class RenderingController
    {
        public RenderingController()
        {
        }
    }
}
