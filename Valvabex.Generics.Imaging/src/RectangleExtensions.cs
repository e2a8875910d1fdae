/*
 * Gathers System.Drawing rectangle helpers for image regions. They measure (Area, Center), combine
 * (Merge, BoundingBox), move rectangles between coordinate frames (Shift, Move, Scale), map them
 * through the rotations and flips of RotateFlipType, and split them into halves. The array
 * overloads apply the single-rectangle version to each element. Int-array conversions and the
 * AForge Blob helper connect these rectangles to other code.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AForge.Imaging;
using Valvabex.Generics.Imaging.Analysis;

namespace Valvabex.Generics.Imaging
{
    public static class RectangleExtensions
    {
        /// <summary>
        /// Width and height are multiplied as doubles so that large sizes do not overflow int; for
        /// example, 50000 by 50000 gives 2.5e9.
        /// </summary>
        public static double Area(this Rectangle ToExtend)
        {
            Validations.NotNull(ToExtend, "ToExtend");
            return ToExtend.IsEmpty ? (double)0 : ((double)ToExtend.Width * (double)ToExtend.Height);
        }

        public static Point Center(this Rectangle ToExtend)
        {
            Validations.NotNull(ToExtend, "ToExtend");
            return new Point(ToExtend.X + ToExtend.Width / 2, ToExtend.Y + ToExtend.Height / 2);
        }

        /// <summary>
        /// Produces one copy of the rectangle for each integer offset from Min to Max inclusive,
        /// shifted along X by that offset. Only offsets accepted by the range's CompareWith are
        /// kept. An offset range of 0–2 that accepts all three yields rectangles at X, X + 1 and X
        /// + 2.
        /// </summary>
        public static IList<Rectangle> HorizontalScan(this Rectangle ToExtend, Range<int> HorizontalOffset)
        {
            Validations.NotNull(ToExtend, "ToExtend");
            Validations.NotNull(HorizontalOffset, "HorizontalOffset");

            var lRects = new List<Rectangle>();

            for (int x = HorizontalOffset.Min; x <= HorizontalOffset.Max; x++)
            {
                if (HorizontalOffset.CompareWith(x))
                {
                    lRects.Add(new Rectangle(ToExtend.X + x, ToExtend.Y, ToExtend.Width, ToExtend.Height));
                }
            }

            return lRects;
        }

        /// <summary>
        /// Returns the union of the two rectangles when their centers lie within CenterTolerance on
        /// both axes, and Rectangle.Empty otherwise; both rectangles need positive width and
        /// height. For example, (0, 0, 10, 10) and (5, 5, 10, 10) have centers (5, 5) and (10, 10),
        /// so with tolerance (10, 10) they merge to (0, 0, 15, 15).
        /// </summary>
        public static Rectangle Merge(this Rectangle ToExtend, Rectangle ToMerge, Size CenterTolerance)
        {
            Validations.NotNull(ToExtend, "ToExtend");
            Validations.IsTrue(ToExtend.Width > 0, "ToExtend");
            Validations.IsTrue(ToExtend.Height > 0, "ToExtend");
            Validations.NotNull(ToMerge, "ToMerge");
            Validations.IsTrue(ToMerge.Width > 0, "ToMerge");
            Validations.IsTrue(ToMerge.Height > 0, "ToMerge");
            Validations.NotNull(CenterTolerance, "CenterTolerance");

            if (System.Math.Abs(Center(ToExtend).X - Center(ToMerge).X) > CenterTolerance.Width
                || System.Math.Abs(Center(ToExtend).Y - Center(ToMerge).Y) > CenterTolerance.Height)
            {
                return Rectangle.Empty;
            }

            var lMerged = new Rectangle(ToExtend.Location, ToExtend.Size);

            lMerged.X = System.Math.Min(ToExtend.X, ToMerge.X);
            lMerged.Y = System.Math.Min(ToExtend.Y, ToMerge.Y);

            // Both branches measure from the smaller Left, so Width spans from the leftmost edge
            // to the largest Right. The vertical case below does the same with Top and Bottom.
            if (ToExtend.Left < ToMerge.Left)
            {
                lMerged.Width = System.Math.Max(ToExtend.Right, ToMerge.Right) - ToExtend.Left;
            }
            else
            {
                lMerged.Width = System.Math.Max(ToExtend.Right, ToMerge.Right) - ToMerge.Left;
            }

            if (ToExtend.Top < ToMerge.Top)
            {
                lMerged.Height = System.Math.Max(ToExtend.Bottom, ToMerge.Bottom) - ToExtend.Top;
            }
            else
            {
                lMerged.Height = System.Math.Max(ToExtend.Bottom, ToMerge.Bottom) - ToMerge.Top;
            }

            return lMerged;
        }

        /// <summary>
        /// Folds every rectangle into the first one with Merge. The int.MaxValue tolerance lets the
        /// center test accept any pair whose center difference fits in an int. An empty array gives
        /// Rectangle.Empty, and every element needs positive width and height to pass Merge's
        /// checks.
        /// </summary>
        public static Rectangle BoundingBox(this Rectangle[] ToExtend, Size? Margin = null)
        {
            Validations.NotNull(ToExtend, "ToExtend");

            if (ToExtend.Length == 0)
            {
                return Rectangle.Empty;
            }

            Rectangle lResult = ToExtend.First();

            foreach (Rectangle lRect in ToExtend)
            {
                lResult = lResult.Merge(lRect, new Size(int.MaxValue, int.MaxValue));
            }

            // The margin is added on every side: margin (2, 3) turns (0, 0, 10, 10) into (-2, -3,
            // 14, 16).
            if (Margin.HasValue)
            {
                lResult = new Rectangle(lResult.X - Margin.Value.Width,
                    lResult.Y - Margin.Value.Height,
                    lResult.Width + 2 * Margin.Value.Width,
                    lResult.Height + 2 * Margin.Value.Height);
            }

            return lResult;
        }

        public static Rectangle Shift(this Rectangle ToExtend, Size ShiftBy)
        {
            return new Rectangle(new Point(ToExtend.Location.X + ShiftBy.Width, ToExtend.Location.Y + ShiftBy.Height), ToExtend.Size);
        }

        public static Rectangle[] Shift(this Rectangle[] ToExtend, Size ShiftBy)
        {
            var result = new List<Rectangle>();

            foreach (var rect in ToExtend)
            {
                result.Add(rect.Shift(ShiftBy));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Expresses the rectangle relative to the origin Zero: with Zero at (10, 5), (12, 7, 4, 4)
        /// becomes (2, 2, 4, 4).
        /// </summary>
        public static Rectangle Move(this Rectangle ToExtend, Point Zero)
        {
            return new Rectangle(
                new Point(ToExtend.Location.X - Zero.X, ToExtend.Location.Y - Zero.Y),
                ToExtend.Size);
        }

        public static Rectangle[] Move(this Rectangle[] ToExtend, Point Zero)
        {
            var result = new List<Rectangle>();

            foreach (var rect in ToExtend)
            {
                result.Add(rect.Move(Zero));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Multiplies position and size alike. A factor of 0 is rejected, a negative factor mirrors
        /// through the origin, and 1 returns the input unchanged.
        /// </summary>
        public static Rectangle Scale(this Rectangle ToExtend, int Factor)
        {
            Validations.IsTrue((Factor != 0), "Invalid request");

            if (Factor == 1)
            {
                return ToExtend;
            }
            return new Rectangle(
                ToExtend.X * Factor,
                ToExtend.Y * Factor,
                ToExtend.Width * Factor,
                ToExtend.Height * Factor);
        }

        public static Rectangle[] Scale(this Rectangle[] ToExtend, int Factor)
        {
            Validations.IsTrue((ToExtend != null && Factor != 0), "Invalid request");

            // With factor 1 the same array instance is returned, so later changes to the result
            // also appear in the input.
            if (Factor == 1)
            {
                return ToExtend;
            }
            var result = new List<Rectangle>();
            foreach (var rect in ToExtend)
            {
                result.Add(rect.Scale(Factor));
            }

            return result.ToArray();
        }

        public static IEnumerable<Rectangle[]> Scale(this IEnumerable<Rectangle[]> ToExtend, int Factor)
        {
            Validations.IsTrue(ToExtend != null && Factor != 0, "Invalid request");

            if (Factor == 1)
            {
                return ToExtend;
            }
            var result = new List<Rectangle[]>();
            foreach (var rects in ToExtend)
            {
                result.Add(rects.Scale(Factor));
            }

            return result.ToArray();
        }

        public static void SortLeftToRight(this List<Rectangle> ToExtend)
        {
            // Orders by X alone using subtraction. List.Sort is not stable, so rectangles with
            // equal X need not keep their relative order.
            ToExtend.Sort((r1, r2) => (r1.X - r2.X));
        }

        public static void SortTopBottom(this List<Rectangle> ToExtend)
        {
            ToExtend.Sort((r1, r2) => (r1.Y - r2.Y));
        }

        public static Size Rotate(this Size ToExtend)
        {
            return new Size(ToExtend.Height, ToExtend.Width);
        }

        /// <summary>
        /// Mirrors across the vertical center line of World, which must contain the rectangle
        /// placed from origin (0, 0). In a world 100 wide, X 10 with width 20 (Right 30) becomes X
        /// 70.
        /// </summary>
        public static Rectangle FlipHorizontal(this Rectangle ToExtend, Size World)
        {
            Validations.IsTrue(new Rectangle(default(Point), World).Contains(ToExtend), "Invalid dimensions");
            return new Rectangle(
                new Point(World.Width - ToExtend.Right, ToExtend.Y),
                ToExtend.Size);
        }

        public static Rectangle FlipVertical(this Rectangle ToExtend, Size World)
        {
            Validations.IsTrue(new Rectangle(default(Point), World).Contains(ToExtend), "Invalid dimensions");
            return new Rectangle(
                new Point(ToExtend.X, World.Height - ToExtend.Bottom),
                ToExtend.Size);
        }

        /// <summary>
        /// Turns a quarter clockwise into the rotated frame of size (World.Height, World.Width). In
        /// World (100, 50), the rectangle (10, 5, 20, 10) has Bottom 15 and becomes (35, 10, 10,
        /// 20).
        /// </summary>
        public static Rectangle RotateCW(this Rectangle ToExtend, Size World)
        {
            Validations.IsTrue(new Rectangle(default(Point), World).Contains(ToExtend), "Invalid dimensions");
            return new Rectangle(
                World.Height - ToExtend.Bottom,
                ToExtend.X,
                ToExtend.Height,
                ToExtend.Width);
        }

        /// <summary>
        /// Turns a quarter counterclockwise: the same rectangle in World (100, 50) has Right 30 and
        /// becomes (5, 70, 10, 20).
        /// </summary>
        public static Rectangle RotateCCW(this Rectangle ToExtend, Size World)
        {
            Validations.IsTrue(new Rectangle(default(Point), World).Contains(ToExtend), "Invalid dimensions");
            return new Rectangle(
                ToExtend.Y,
                World.Width - ToExtend.Right,
                ToExtend.Height,
                ToExtend.Width);
        }

        /// <summary>
        /// Maps a rectangle through a RotateFlipType by composing the quarter turns and flips
        /// above. World is the size before the transform. Flips applied after a quarter turn use
        /// World.Rotate() because they act in the rotated frame. Enum names that alias these eight
        /// values take the same cases, and any other value returns the rectangle unchanged.
        /// </summary>
        public static Rectangle Rotate(this Rectangle ToRotate, RotateFlipType Type, Size World)
        {
            Rectangle lRetVal = ToRotate;
            switch (Type)
            {
                case RotateFlipType.RotateNoneFlipNone:
                    return lRetVal;

                case RotateFlipType.Rotate90FlipNone:
                    lRetVal = ToRotate.RotateCW(World);
                    break;

                case RotateFlipType.Rotate180FlipNone:
                    lRetVal = lRetVal.FlipHorizontal(World).FlipVertical(World);
                    break;

                case RotateFlipType.Rotate270FlipNone:
                    lRetVal = ToRotate.RotateCCW(World);
                    break;

                case RotateFlipType.RotateNoneFlipX:
                    lRetVal = lRetVal.FlipHorizontal(World);
                    break;

                case RotateFlipType.Rotate90FlipX:
                    lRetVal = ToRotate.RotateCW(World).FlipHorizontal(World.Rotate());
                    break;

                case RotateFlipType.Rotate180FlipX:
                    lRetVal = lRetVal.FlipVertical(World);
                    break;

                case RotateFlipType.Rotate270FlipX:
                    lRetVal = ToRotate.RotateCW(World).FlipVertical(World.Rotate());
                    break;

                default:
                    break;
            }
            return lRetVal;
        }

        /// <summary>
        /// AsSize and AsArray convert between a Size and a two-element [width, height] array; the
        /// rectangle forms use [x, y, width, height].
        /// </summary>
        public static Size AsSize(this int[] ToExtend)
        {
            Validations.NotNull(ToExtend, "ToExtend");
            Validations.IsTrue(ToExtend.Length == 2, "Dimension mismatch");

            return new Size(ToExtend[0], ToExtend[1]);
        }

        public static int[] AsArray(this Size ToExtend)
        {
            Validations.NotNull(ToExtend, "ToExtend");

            return new int[] { ToExtend.Width, ToExtend.Height };
        }

        public static int[] AsArray(this Rectangle ToExtend)
        {
            return new int[] { ToExtend.Left, ToExtend.Top, ToExtend.Width, ToExtend.Height };
        }

        public static Rectangle AsRectangle(this int[] ToExtend)
        {
            Validations.IsTrue(ToExtend.Length == 4, "Invalid vector size");
            return new Rectangle(ToExtend[0], ToExtend[1], ToExtend[2], ToExtend[3]);
        }

        public static string AsString(this Rectangle ToExtend)
        {
            var lBuilder = new System.Text.StringBuilder();
            lBuilder.AppendFormat("(x:{0},y:{1}),(w:{2},h:{3})",
                ToExtend.Left,
                ToExtend.Top,
                ToExtend.Width,
                ToExtend.Height);
            return lBuilder.ToString();
        }

        /// <summary>
        /// Moves the blob's bounding rectangle, keeping its size, so that its integer center sits
        /// on the center of gravity truncated to int. For example, rectangle (0, 0, 10, 10) with
        /// center (5, 5) and gravity (7.8, 4.2) shifts by (2, -1) to (2, -1, 10, 10).
        /// </summary>
        public static Rectangle CenterOfGravityRectangle(this Blob ToEvaluate)
        {
            System.Drawing.Rectangle lRect = ToEvaluate.Rectangle;
            Point lCenterPoint = lRect.Center();
            AForge.Point lCenterOfGravity = ToEvaluate.CenterOfGravity;
            return lRect.Shift(new Size((int)lCenterOfGravity.X - lCenterPoint.X, (int)lCenterOfGravity.Y - lCenterPoint.Y));
        }

        /// <summary>
        /// Cuts the rectangle into two halves: side by side when SplitHorizontally is true, stacked
        /// otherwise. An odd size gives the extra pixel to the second half, so width 7 splits into
        /// 3 and 4.
        /// </summary>
        public static Rectangle[] Split(this Rectangle ToSplit, bool SplitHorizontally = true)
        {
            var LeftRect = SplitHorizontally ?
                    new Rectangle(ToSplit.X, ToSplit.Y, ToSplit.Width / 2, ToSplit.Height) :
                    new Rectangle(ToSplit.X, ToSplit.Y, ToSplit.Width, ToSplit.Height / 2);

            var RightRect = SplitHorizontally ?
                new Rectangle(ToSplit.X + LeftRect.Width, ToSplit.Y, ToSplit.Width - LeftRect.Width, ToSplit.Height) :
                new Rectangle(ToSplit.X, ToSplit.Y + LeftRect.Height, ToSplit.Width, ToSplit.Height - LeftRect.Height);

            return new Rectangle[] { LeftRect, RightRect };
        }

        public static Rectangle[] Split(this Rectangle[] ToSplit, bool SplitHorizontally = true)
        {
            var lResults = new List<Rectangle>();

            foreach (var lRect in ToSplit)
            {
                lResults.AddRange(lRect.Split(SplitHorizontally));
            }

            return lResults.ToArray();
        }

        /// <summary>
        /// Replaces the element at Index with its two halves, so the result is one element longer
        /// and the later elements move up by one.
        /// </summary>
        public static Rectangle[] Split(this Rectangle[] ToSplit, int Index, bool SplitHorizontally = true)
        {
            var lRects = ToSplit.ToList();

            var lSplits = ToSplit[Index].Split(SplitHorizontally);

            lRects.RemoveAt(Index);

            lRects.InsertRange(Index, lSplits);

            return lRects.ToArray();
        }

        /// <summary>
        /// Sorts Indexes in place, which reorders the caller's array, then splits in ascending
        /// order. Each earlier split adds one element, hence the i offset. For A, B, C with [0, 2],
        /// the first split gives A1, A2, B, C, and index 1 + 2 = 3 then splits C. A repeated index
        /// such as [1, 1] splits the second half of the first split.
        /// </summary>
        public static Rectangle[] Split(this Rectangle[] ToSplit, int[] Indexes, bool SplitHorizontally = true)
        {
            Array.Sort(Indexes);

            for (int i = 0; i < Indexes.Length;i++)
            {
                ToSplit = ToSplit.Split(i + Indexes[i], SplitHorizontally);
            }

            return ToSplit;
        }
    }
}
