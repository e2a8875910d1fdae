/*
 * Builds a list of colors by linear interpolation between key colors, segment by segment, with a
 * step count for each segment. When Brush is set, Generate first rebuilds the key colors and step
 * counts from the brush's gradient stops so the palette comes out PaletteSize long; otherwise
 * Colors and StepsCount are used as given.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Valvabex.UI.Controls
{
    public class GradientColorRamp
    {
        #region Public Fields
        public List<Color> Colors { get { return _colors; } }
        public List<int> StepsCount { get { return _steps; } }
        public int PaletteSize { get; set; }
        public List<Color> Palette { get { return _paltte; } }
        public LinearGradientBrush Brush { get; set; }
        #endregion // Public Fields

        #region Public Methods
        public void Generate()
        {
            if (Brush != null)
                UpdateFromBrush();

            Palette.Clear();
            int index = 0;

            for (int i = 0; i < Colors.Count - 1; i++)
            {
                int stepsCount;
                if (StepsCount.Count > i)
                {
                    stepsCount = StepsCount[i];
                }
			    else
                {
                    stepsCount = PaletteSize;
                }

                // Each segment runs from its start color to its end color inclusive, so after the
                // first segment the j = 0 color repeats the previous end and is skipped. Example:
                // black to white in 3 steps gives red channel values 0, 127 and 255.
                for (int j = 0; j < stepsCount; j++)
                {
                    index++;
                    Color color = GetColor(Colors[i], Colors[i+1], (double)j / (stepsCount - 1));

                    if (i <= 0 || j != 0)
                        Palette.Add(color);
                }
            }
        }

        /// <summary>
        /// Interpolates each RGB channel and truncates toward zero. Alpha is not carried over, and
        /// FromRgb makes the result opaque.
        /// </summary>
        public static Color GetColor(Color startColor, Color endColor, double distance)
        {
            double delR = startColor.R - endColor.R;
            double delG = startColor.G - endColor.G;
            double delB = startColor.B - endColor.B;

            byte R = (byte)(startColor.R - delR * distance);
            byte G = (byte)(startColor.G - delG * distance);
            byte B = (byte)(startColor.B - delB * distance);

            return Color.FromRgb(R, G, B);
        }

        #endregion // Public Methods


        #region Private Methods
        void UpdateFromBrush()
        {
            Colors.Clear();
            StepsCount.Clear();
            int i = 0;
            int count = Brush.GradientStops.Count;
            // Each segment after the first drops one duplicate color, so adding count - 2 extra
            // steps makes the palette exactly PaletteSize long. Example: PaletteSize 10 with stops
            // at 0, 0.5 and 1 gives 11 steps split 6 and 5, and 6 + 5 - 1 = 10 colors.
            int stepCount = PaletteSize + count - 2;
            int totalSteps = 0;
            for (; i < count - 1; i++)
            {
                double dif = Brush.GradientStops[i + 1].Offset - Brush.GradientStops[i].Offset;
                int stepCountforSegment = (int)(stepCount * dif + 0.5);
                // The last segment takes the remainder, so rounding cannot change the total.
                if (i == count - 2)
                    stepCountforSegment = stepCount - totalSteps;
                StepsCount.Add(stepCountforSegment);
                totalSteps += stepCountforSegment;
                Colors.Add(Brush.GradientStops[i].Color);
            }
            Colors.Add(Brush.GradientStops[i].Color);
        }
        #endregion // Private Methods

        #region Private Fields
        private List<System.Windows.Media.Color> _colors = new List<System.Windows.Media.Color>();
        private List<System.Windows.Media.Color> _paltte = new List<System.Windows.Media.Color>();
        private List<int> _steps = new List<int>();
        #endregion // Private Fields

    }
}
