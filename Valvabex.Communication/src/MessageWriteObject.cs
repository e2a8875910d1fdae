using System.Collections;
using Valvabex.Generics;
using Valvabex.Communication.Structures;

namespace Valvabex.Communication
{
    /// <summary>
    /// The name is the firmware record a structure reports (OPMODE, RES, EXCP, HINIT ...), else its
    /// MessageName attribute or type name.
    /// A command message is the structure's name followed by its command fields with their values,
    /// e.g. "OPMODE sq0=sA0 go=1"; Parameters, when given, name the fields instead.
    /// </summary>
    public partial class MessageCommand<TCommandStructure>
    {
        public MessageCommand(TCommandStructure instance)
            : this(instance, null)
        { }

        protected override void WriteObject(TCommandStructure instance, IList parameters)
        {
            MessageWriter writer = new MessageWriter();
            writer.WriteName(instance is INameable ? ((INameable)instance).Name : GetObjectName(instance));
            writer.WriteFields(instance, parameters ?? ((IFieldsContainer)instance).FieldsCommand);
            Buffer = writer.ToString();
        }
    }

    /// <summary>
    /// A query message is the structure's name followed by the names of the fields asked for, e.g.
    /// "EXCP code s".
    /// </summary>
    public partial class MessageQuery<TCommandStructure>
    {
        public MessageQuery(TCommandStructure instance)
            : this(instance, null)
        { }

        protected override void WriteObject(TCommandStructure instance, IList parameters)
        {
            MessageWriter writer = new MessageWriter();
            writer.WriteName(instance is INameable ? ((INameable)instance).Name : GetObjectName(instance));
            writer.WriteNames(parameters ?? ((IFieldsContainer)instance).FieldsQuery);
            Buffer = writer.ToString();
        }
    }
}
