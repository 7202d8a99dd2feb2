using System;
using Drawing2D;
using System.Windows;
using DraviDor.Model;

namespace DraviDor.Rendering.TrackRenderers
{
	/// <summary>
	/// So far this only keeps the factory and the frame provider; it renders nothing and holds
	/// nothing that needs disposing.
	/// </summary>
	public class StopMotionTrackRenderer : IDisposable
	{
		IRenderFactory factory;
		IFrameProvider frameProvider;

		public StopMotionTrackRenderer (IRenderFactory factory, IFrameProvider frameProvider)
		{
			this.factory = factory;
			this.frameProvider = frameProvider;
		}

		public void Dispose ()
		{

		}
	}
}
