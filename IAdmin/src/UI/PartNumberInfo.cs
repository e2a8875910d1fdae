/*
 * Holds an ID, a name and a part number, all set only through the constructor. ToString shows the
 * name followed by the part number in parentheses, such as "Pump (A-1)".
 */
namespace Valvabex.Utilities.IAdmin.UI
{
    public class PartNumberInfo
    {
        public string ID { get; private set; }

        public string Name { get; private set; }

        public string PartNumber { get; private set; }

        public PartNumberInfo(string id, string name, string part_number)
        {
            this.ID = id;
            this.Name = name;
            this.PartNumber = part_number;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", this.Name, this.PartNumber);
        }
    }
}
