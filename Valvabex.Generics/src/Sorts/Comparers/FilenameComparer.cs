using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Valvabex.Generics.Sorts.Comparers
{
    /// <summary>
    /// Orders file names the way people read them: digit runs by number ("img2" before "img10"),
    /// the rest without regard to case.
    /// </summary>
    public class FilenameComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (x == null || y == null) return x == null ? (y == null ? 0 : -1) : 1;
            var a = Regex.Split(x, @"(\d+)");
            var b = Regex.Split(y, @"(\d+)");
            for (int i = 0; i < System.Math.Min(a.Length, b.Length); i++)
            {
                int r;
                decimal na, nb;
                if (i % 2 == 1 && decimal.TryParse(a[i], out na) && decimal.TryParse(b[i], out nb))
                    r = na.CompareTo(nb);
                else
                    r = string.Compare(a[i], b[i], StringComparison.OrdinalIgnoreCase);
                if (r != 0) return r;
            }
            return a.Length.CompareTo(b.Length);
        }
    }
}
