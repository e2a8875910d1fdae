/*
 * Builds a fixed number of numbered extraction positions for one kit and protocol, and turns the
 * numbers of the positions in use into a short list string with ranges. Each position holds its
 * own scanned identifiers and its own copy of the kit box. ExtractionPosition keeps its lot number
 * in that kit box when there is one. ToPositionString takes the in-use positions in array order,
 * which is ascending by number, and passes their numbers to CreateNumberList.
 */
namespace Valvabex.Instruments.Ares
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using Protocols;
    using Generics;

    public class ExtractionPosition
    {
        private string _lotNumber;

        /// <summary>
        /// A new position starts with an empty KitBox, so LotNumber reads from and writes to that
        /// box unless KitBox is later set to null.
        /// </summary>
        public ExtractionPosition()
        {
            KitBox = new KitBox();
        }
        
        public bool IsInUse { get; set; }

        public KitBox KitBox { get; set; }

        public string SampleID { get; set; }

        public string CartridgeID { get; set; }

        /// <summary>
        /// Reads and writes go to KitBox when it is present, so assigning a different KitBox also
        /// changes the lot number seen here. The backing field is used only while KitBox is null.
        /// </summary>
        public string LotNumber
        {
            get
            {
                if (KitBox != null)
                    return KitBox.LotNumber;

                return _lotNumber;
            }
            set
            {
                if (KitBox != null)
                    KitBox.LotNumber = value;
                else
                    _lotNumber = value;
            }
        }

        public string ElutionTubeID { get; set; }

        public int PositionNumber { get; set; }

        public string FirstCustomScannedField { get; set; }

        public string SecondCustomScannedField { get; set; }

        public bool IsTracked { get; set; }
    }

    public class ExtractionProtocolModel
    {
        private readonly Protocol m_protocol;
        private readonly ExtractionPosition[] m_positions;
        private readonly AresKit m_kit;

        public ExtractionProtocolModel(AresKit kit, Protocol protocol, KitBox kitBox, string defaultSampleIDBase, int positions = 16)
        {
            Validations.NotNull(protocol, "protocol");
            Validations.NotNull(kit, "kit");
            Validations.NotNull(kit, "kitBox");

            m_kit = kit;
            m_protocol = protocol;

            m_positions = new ExtractionPosition[positions];
            for (int i = 0; i < positions; i++)
            {
                var identifier = i + 1;
                // Position numbers start at 1, so index i holds PositionNumber i + 1. Each
                // position gets its own DeepCopy, so editing one position's lot number leaves the
                // others unchanged. A null kitBox leaves KitBox null.
                m_positions[i] = new ExtractionPosition
                {
                    PositionNumber = identifier,
                    KitBox = kitBox != null ? kitBox.DeepCopy() : null,
                    IsInUse = false,
                };
            }
        }

        public AresKit Kit 
        {
            get { return m_kit; }
        }

        public Protocol Protocol 
        {
            get { return m_protocol; }
        }

        public IEnumerable<ExtractionPosition> ExtractionPositions
        {
            get { return m_positions; }
        }

        public override string ToString()
        {
            return m_protocol.Name;
        }

        public string ToPositionString()
        {
            return CreateNumberList(
                m_positions
                    .Where(p => p.IsInUse)
                    .Select(p => p.PositionNumber)
                    .ToList());
        }

        /// <summary>
        /// Only runs of three or more consecutive numbers become ranges; pairs stay
        /// comma-separated. Traced for [1,2,3,5]: 1 is written; at 2, next minus previous is 3 - 1
        /// = 2, so "-" is added; at 3, 5 - 2 is not 2, so "3" ends the range; then ",5". The result
        /// is "1-3,5". An input of [1,2] gives "1,2", and an empty list gives "".
        /// </summary>
        private static string CreateNumberList(List<int> numbers)
        {
            var builder = new StringBuilder();

            // loop through each number in the list
            int previous = int.MinValue;
            int count = numbers.Count;
            bool isSequential = false;
            for (int i = 0; i < count; ++i)
            {
                bool isFirst = i == 0;
                bool isLast = i == count - 1;
                int current = numbers[i];
                // previous starts at int.MinValue and next is int.MinValue on the last item. With
                // the positive position numbers used here, the unchecked subtraction against
                // int.MinValue never equals 2, so the first and last numbers are always written
                // out.
                int next = isLast ? int.MinValue : numbers[i + 1];

                // if there are more than two sequentially increasing in a row
                if (next - previous == 2)
                {
                    // create a range using the range identifier
                    if (!isSequential)
                    {
                        builder.Append("-");
                        isSequential = true;
                    }
                }
                // add a new number to the list
                else
                {
                    // separate from the first number/range
                    if (!isSequential && !isFirst)
                        builder.Append(",");

                    builder.Append(current);
                    // After a range end is written without a comma, clearing the flag lets the
                    // next written number get its comma.
                    isSequential = false;
                }

                // save this number
                previous = current;
            }

            return builder.ToString();
        }
    }
}
