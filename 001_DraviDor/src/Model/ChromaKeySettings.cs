/*
 * Holds chroma key settings compared by value; Disabled returns an instance with only Enabled set,
 * leaving tolerance, smoothing and color at their defaults.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace DraviDor.Model
{
	public struct ChromaKeySettings
	{
		public bool Enabled { get; set; }
		public double Tolerance { get; set; }
		public double Smoothing { get; set; }
		public Color Color { get; set; }
		
		public static ChromaKeySettings Disabled
		{
			get
			{
				return new ChromaKeySettings { Enabled = false };
			}
		}
		
		public override bool Equals(object obj)
		{
			if (!(obj is ChromaKeySettings))
				return false;
			
			var other = (ChromaKeySettings)obj;
			// Equality needs all four fields to match, and the hash XORs the same four, so equal
			// settings hash alike.
			return Enabled == other.Enabled && Tolerance == other.Tolerance && Smoothing == other.Smoothing && Color.Equals(other.Color);
		}
		
		public override int GetHashCode()
		{
			return Enabled.GetHashCode() ^ Tolerance.GetHashCode() ^ Smoothing.GetHashCode() ^ Color.GetHashCode();
		}
	}
}
