/*
 * Kinds of formula parameter: a string, a cell range or another formula.
 */
namespace Valvabex.Generics.Exports.Excel.Formulas
{
    public enum ParameterType
    {
        String = 0,
        Range,
        Formula
    }
}
