namespace Valvabex.Portal.Labware
{
    /// <summary>
    /// One parsed sample; Index is the numeric plate position from RowSampleParser.ToIndex.
    /// </summary>
    public class SampleImportInfo
    {
        public string SampleID { get; set; }

        public int Index { get; set; }

        public string CatalogNumber { get; set; }

        public string LotNumber { get; set; }

        public string LotExpirationDate { get; set; }
    }
}
