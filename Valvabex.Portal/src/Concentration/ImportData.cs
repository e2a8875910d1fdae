/*
 * One concentration value for one sample and one target.
 */
namespace Valvabex.Portal.Concentration
{
    public class ImportData
    {
        public string SampleID { get; set; }

        public string Target { get; set; }

        public double Concentration { get; set; }
    }
}
