/*
 * Default font height and a five-second default duration for centered titles.
 */
using System;

namespace DraviDor.Model
{
	public static class CenteredTitlesDefaults
	{
		public const double DefaultFontHeight = 16;
		public static readonly TimeSpan DefaultDuration = TimeSpan.FromSeconds(5);
	}
}
