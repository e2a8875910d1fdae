namespace Valvabex.Portal.Template
{
    public enum ColumnType
    {
        SampleID,
        TargetConcentration,
        /// <summary>
        /// Used when each row carries one target and its concentration.
        /// </summary>
        TargetName, //Target for concentration of a single sample
        Concentration,
        Position,
        CatalogNumber,
        LotNumber,
        LotExpirationDate
    }
}
