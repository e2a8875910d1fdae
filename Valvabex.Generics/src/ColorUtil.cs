/*
 * Converts between System.Drawing.Color and hue, saturation and value, with hue in degrees from
 * GetHue and saturation and value as fractions from 0 to 1.
 */
using System;
using System.Drawing;
using System.Linq;

namespace Valvabex.Generics
{
	public class ColorUtil
	{
		/// <summary>
		/// Convert RGB to HSV
		/// </summary>
		/// <param name="color"></param>
		/// <param name="hue"></param>
		/// <param name="saturation"></param>
		/// <param name="value"></param>
		public static void ColorToHSV(Color color, out double hue, out double saturation, out double value)
		{
			int max = System.Math.Max(color.R, System.Math.Max(color.G, color.B));
			int min = System.Math.Min(color.R, System.Math.Min(color.G, color.B));

			hue = color.GetHue();
			saturation = (max == 0) ? 0 : 1d - (1d * min / max);
			value = max / 255d;
		}

		/// <summary>
		/// Convert HSV to RGB
		/// </summary>
		/// <param name="hue">hue</param>
		/// <param name="saturation">saturation</param>
		/// <param name="value"></param>
		/// <returns>Color</returns>
		public static Color ColorFromHSV(double hue, double saturation, double value)
		{
			int v = 31;

			try
			{
				// hi picks the 60-degree sector and f the position inside it. Example: hue 30,
				// saturation 1, value 1 gives hi 0, f 0.5, v 255, p 0 and t 128, so the result is
				// (255, 128, 0).
				int hi = Convert.ToInt32(System.Math.Floor(hue / 60)) % 6;

				double f = hue / 60 - System.Math.Floor(hue / 60);

				value = value * 255;
				v = Convert.ToInt32(value);
				int p = Convert.ToInt32(value * (1 - saturation));
				int q = Convert.ToInt32(value * (1 - f * saturation));
				int t = Convert.ToInt32(value * (1 - (1 - f) * saturation));

				if (hi == 0)
					return Color.FromArgb(255, v, t, p);
				else if (hi == 1)
					return Color.FromArgb(255, q, v, p);
				else if (hi == 2)
					return Color.FromArgb(255, p, v, t);
				else if (hi == 3)
					return Color.FromArgb(255, p, q, v);
				else if (hi == 4)
					return Color.FromArgb(255, t, p, v);
				else
					return Color.FromArgb(255, v, p, q);

			}
			catch
			{
				// A failed conversion or FromArgb call, such as a channel outside 0 to 255,
				// returns red at level v, which is still 31 if the failure came before v was set.
				return Color.FromArgb(255, v, 0, 0);
			}
		}
	}
}
