using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DraviDor.Model
{
	/// <summary>
	/// Orders strings with their digit runs compared as numbers, so "img2" comes before "img10".
	/// </summary>
	public class NaturalComparer : IComparer<string>
	{
		private static readonly Regex Parts = new Regex(@"\d+|\D+");
		private readonly CultureInfo culture;

		public NaturalComparer(CultureInfo culture)
		{
			this.culture = culture;
		}

		public int Compare(string x, string y)
		{
			var xs = Parts.Matches(x ?? "");
			var ys = Parts.Matches(y ?? "");
			for (int i = 0; i < xs.Count && i < ys.Count; i++)
			{
				string a = xs[i].Value, b = ys[i].Value;
				int result;
				if (char.IsDigit(a[0]) && char.IsDigit(b[0]))
				{
					string ta = a.TrimStart('0'), tb = b.TrimStart('0');
					result = ta.Length != tb.Length ? ta.Length.CompareTo(tb.Length) : string.CompareOrdinal(ta, tb);
				}
				else
				{
					result = string.Compare(a, b, true, culture);
				}
				if (result != 0)
					return result;
			}
			return xs.Count.CompareTo(ys.Count);
		}
	}
}
