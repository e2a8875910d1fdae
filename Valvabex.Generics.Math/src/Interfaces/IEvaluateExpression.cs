namespace Valvabex.Generics.Math.Interfaces
{
    /// <summary>
    ///   A fitted expression that can be printed and evaluated.
    /// </summary>
    public interface IEvaluateExpression
    {
        string ToString(string format);

        double Evaluate(string expression);
    }
}
