/*
 * Fill patterns for a cell interior, as used by IInteriorOptions; Solid is zero, and the others
 * are gray shades and stripe or cross variants.
 */
namespace Valvabex.Generics.Exports.Excel.Stylers
{
    public enum Pattern
    {
        Solid = 0,
        Gray25,
        Gray50,
        Gray75,
        Gray125,
        Gray0625,
        HorzStripe,
        VertStripe,
        ReverseDiagStripe,
        DiagStripe,
        DiagCross,
        ThickDiagCross,
        ThinHorzStripe,
        ThinVertStripe,
        ThinReverseDiagStripe,
        ThinDiagStripe,
        ThinHorzCross,
        ThinDiagCross
    }
}
