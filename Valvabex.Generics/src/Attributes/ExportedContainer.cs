using System;
using System.Runtime.Serialization;
namespace Valvabex.Generics.Attributes
{
    /// <summary>
    /// Tagging a class member of a collection or array type with the ExportedContainer attribute will permit export services to use this information
    /// during the process of outputting instance data to a tabular form.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    [DataContract(Namespace = "")]
    public class ExportedContainer : Attribute, IValidate
    {
        /// <summary>
        /// Indicates whether or not this element is intended to be serialized on the client side for external consumption.
        /// </summary>
        [DataMember]
        public Boolean InternalOnly { get; set; }
        /// <summary>
        /// Indicates whether or not this element is considered to be deprecated.  Deprecated fields should occur last in a sequence of
        /// decorated elements when being used for tabulated forms.
        /// </summary>
        [DataMember]
        public Boolean Deprecated { get; set; }
        /// <summary>
        /// If this member represents a container (collection, or array) then the Label can be used to provide a heading for subsequent exported
        /// elements.
        /// </summary>
        [DataMember]
        public String Label { get; set; }
        /// <summary>
        /// If this member is a collection or an array, then the Type specified in here will be taken on by each elements which has no ExportedContainer.Type tags.
        /// </summary>
        [DataMember]
        public Type Type { get; set; }
        /// <exception cref="System.ArgumentException">Label is empty or whitespace</exception>
        public virtual void Validate()
        {
            // Null and empty labels are allowed; only a label made entirely of whitespace throws.
            if (Label != null && Label != String.Empty && String.IsNullOrWhiteSpace(Label))
                throw new ArgumentException("Label");
        }
    }
}
