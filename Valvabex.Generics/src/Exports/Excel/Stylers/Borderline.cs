/*
 * Line styles for cell borders, with Continuous as the zero value.
 */
namespace Valvabex.Generics.Exports.Excel.Stylers
{
    public enum Borderline
    {
        Continuous = 0,
        Dash,
        DashDot,
        DashDotDot,
        Double,
        Dot,
        SlantDashDot
    }
}
