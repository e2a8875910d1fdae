/*
 * A serializable checklist entry: a name and whether it has been confirmed.
 */
namespace Valvabex.Instruments.Ares
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ChecklistItem
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool IsConfirmed { get; set; }
    }
}
