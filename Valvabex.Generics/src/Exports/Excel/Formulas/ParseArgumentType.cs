/*
 * Kinds of argument met while parsing formulas: function, range or absolute range.
 */
using System;

namespace Valvabex.Generics.Exports.Excel.Formulas
{
    internal enum ParseArgumentType
    {
        None = 0,
        Function,
        Range,
        AbsoluteRange
    }
}
