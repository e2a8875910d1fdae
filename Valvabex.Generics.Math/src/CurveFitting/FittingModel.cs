namespace Valvabex.Generics.Math.CurveFitting
{
    /// <summary>
    ///   Curve-fitting models that BaseFit.Create builds by name.
    /// </summary>
    public enum FittingModel
    {
        SimpleMeasurement,
        Linear,
        Quadratic,
        Cubic,
        TwoParameter,
        FourParameterSimple
    }
}
