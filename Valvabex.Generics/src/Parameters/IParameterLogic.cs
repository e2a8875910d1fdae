/*
 * A boolean result over operand parameters, updated from an array or an IParameters list.
 */
namespace Valvabex.Generics.Parameters
{
    public interface IParameterLogic
    {
        bool Logic { get; }
        IParameter[] Operands { get; }
        void Update(params IParameter[] Set);
        void Update(IParameters List);
    }
}
