/*
 * Lets an object check itself through Validate, which returns nothing.
 */
namespace Valvabex.Generics
{
    public interface IValidate
    {
        void Validate();
    }
}
