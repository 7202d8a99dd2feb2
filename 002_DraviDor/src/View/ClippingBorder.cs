/*
 * A Border that clips its child to the inside of its rounded corners, so the content does not draw
 * over the curved edge. Setting Child puts back the local clip the previous child had before it
 * was added. On every render, one shared rectangle geometry is resized to the border's inner area
 * and assigned as the current child's clip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DraviDor.View
{
    public class ClippingBorder : Border
    {
        /// <summary>
        /// Local Clip value of the current child, read when it was set, so it can be restored when
        /// the child is replaced.
        /// </summary>
        object _oldClip;
        RectangleGeometry _clipRect = new RectangleGeometry();

        /// <summary>
        /// @internal 
        /// </summary>
        public override UIElement Child
        {
            get
            {
                return base.Child;
            }
            set
            {
                if (Child != value)
                {
                    if (Child != null)
                    {
                        Child.SetValue(UIElement.ClipProperty, _oldClip);
                    }
                    if (value != null)
                    {
                        _oldClip = value.ReadLocalValue(UIElement.ClipProperty);
                    }
                    else
                    {
                        _oldClip = null;
                    }
                    base.Child = value;
                }
            }
        }

        /// <summary>
        /// @internal 
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            OnApplyChildClip();
            base.OnRender(dc);
        }

        /// <summary>
        /// @internal 
        /// </summary>
        protected virtual void OnApplyChildClip()
        {
            UIElement child = Child;
            if (child != null)
            {
                // The corner radius is the top-left radius less half the left border thickness,
                // floored at 0; a radius of 10 with a border of 4 gives 8. The top-left value is
                // used for all four corners.
                _clipRect.RadiusY = _clipRect.RadiusX = Math.Max(0, CornerRadius.TopLeft - BorderThickness.Left * 0.5);
                var rect = new Rect(RenderSize);
                // The rectangle starts at 0,0 and shrinks by the total border thickness on each
                // axis; a RenderSize of 100x50 with a thickness of 2 all round gives 96x46.
                rect.Height = rect.Height - (BorderThickness.Top + BorderThickness.Bottom);
                rect.Width = rect.Width-(BorderThickness.Left + BorderThickness.Right);
                _clipRect.Rect = rect;
                child.Clip = _clipRect;
            }
        }
    }
}
