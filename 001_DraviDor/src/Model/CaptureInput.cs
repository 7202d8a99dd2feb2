/*
 * Wraps a capture stream as a selectable input, exposing its name and a snapshot of its supported
 * formats, with equality and disposal passed through to the stream.
 */
using System;
using System.Linq;

namespace DraviDor.Model
{
	public class CaptureInput : IDisposable
	{
		private MediaCapture.CaptureStream stream;
		internal MediaCapture.CaptureStream Stream { get { return stream; } }
		public string FriendlyName { get { return stream.FriendlyName; } }
		public CaptureInputFormat[] SupportedFormats { get; private set; }
		
		public CaptureInput(MediaCapture.CaptureStream stream)
		{
			this.stream = stream;
			// The formats are copied into an array once here, so later changes on the stream are
			// not reflected in it.
			SupportedFormats = stream.SupportedFormats.Select(x => new CaptureInputFormat(x.Width, x.Height, x.Compression)).ToArray();
		}
		
		/// <summary>
		/// Two wrappers are equal when their streams are equal, and GetHashCode follows the same
		/// rule, so either one finds the same dictionary entry.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is CaptureInput))
				return false;
			
			var other = (CaptureInput)obj;
			return stream.Equals(other.stream);
		}
		
		public override int GetHashCode()
		{
			return stream.GetHashCode();
		}
		
		public void Dispose()
		{
			// The null check makes a second Dispose call do nothing.
			if(stream != null)
			{
				stream.Dispose();
				stream = null;
			}
		}
		
		public override string ToString()
		{
			return FriendlyName;
		}
	}
	
	public struct CaptureInputFormat
	{
		public int Compression { get; private set; }
		public int Height { get; private set; }
		public int Width { get; private set; }
		
		public CaptureInputFormat(int width, int height, int compression)
		{
			// Assigning a fresh default value first lets the constructor set the auto-properties
			// of this struct, which older C# requires.
			this = new CaptureInputFormat();
			this.Width = width;
			this.Height = height;
			this.Compression = compression;
		}
	}
}
