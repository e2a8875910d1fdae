using System;
using System.Runtime.Serialization;
namespace Valvabex.Generics.Attributes
{
    /// <summary>
    /// Tagging a class member with the ExportedProperty attribute will permit export services to use this information
    /// during the process of outputting instance data to a tabular form.  To explicitly name a table element's [header->value], with full control you may supply a Label.
    /// You may also limit the amount of text yielded as the contents of a correspond value cell using the MaxLength property.  This can be a useful feature
    /// when audting long string properties etc.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    [DataContract(Namespace = "")]
    public class ExportedProperty : ExportedContainer, IValidate
    {
        /// <summary>
        /// If this member is an array, list, collection, you may want to export each member in its own column, as a header key, value reversed table.
        /// To tag each element in the container with a nuber you must supply a name for the tags place holder.
        /// </summary>
        [DataMember]
        public String Name { get; set; }
        /// <summary>
        /// If this value is greater than zero, it will be used to limit the length of the written value used in table value cells.
        /// </summary>
        [DataMember]
        public Int32 MaxLength { get; set; }
        /// <summary>
        /// The name of either a string format, or a Valvabex.Generics.Exports.Formatters.Format class can be supplied to modify the default Tostring() of the
        /// decorated member.  If Formatter is a string which does not correspond to an Export Formatter class, then the Format method on the decorated methods invokes
        /// the first overload of ToString which takes a string format as an argument: value.ToString( formatter ).
        /// </summary>
        [DataMember]
        public String Formatter { get; set; }

        /// <exception cref="System.ArgumentException">Name is empty or whitespace</exception>
        public override void Validate()
        {
            // Runs the Label check first, so a whitespace-only Label throws before Name is
            // checked.
            base.Validate();
            // Unlike Label, Name is required: null, empty or whitespace all throw.
            if (String.IsNullOrWhiteSpace(Name))
                throw new ArgumentException("Name");
        }
    }
}
