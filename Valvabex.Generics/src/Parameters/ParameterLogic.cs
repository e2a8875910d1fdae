using System.Linq;
using System.Runtime.Serialization;

namespace Valvabex.Generics.Parameters.Logic
{
    /// <summary>
    /// Condition made of parameters: Logic is true when every operand's value is true (or there
    /// are no operands). Update takes the values of same-named parameters.
    /// </summary>
    [DataContract(Namespace = "")]
    [KnownType(typeof(Parameter))]
    public class ParameterLogic : IParameterLogic
    {
        [DataMember]
        public IParameter[] Operands { get; set; }

        public virtual bool Logic
        {
            get { return Operands == null || Operands.All(o => o != null && o.AsBoolean); }
        }

        public void Update(params IParameter[] Set)
        {
            if (Operands == null || Set == null) return;
            foreach (var Source in Set.Where(s => s != null))
                foreach (var Operand in Operands.Where(o => o != null && o.Name == Source.Name))
                    Operand.Value = Source.Value;
        }

        public void Update(IParameters List)
        {
            if (List != null) Update(List.Values.ToArray());
        }
    }
}
