/*
 * Bit flags for the sides of a border, which can be combined; All sets all four bits, giving 15.
 */
using System;

namespace Valvabex.Generics.Exports.Excel.Stylers
{
    [Flags]
    public enum BorderSides
    {
        None = 0,
        Top = 1,
        Left = 2,
        Bottom = 4,
        Right = 8,
        All = Top | Left | Bottom | Right
    }
}
