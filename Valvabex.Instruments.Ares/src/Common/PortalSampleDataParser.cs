using Valvabex.Generics;
using Valvabex.Portal.Model;
using System.Collections.Generic;

namespace Valvabex.Instruments.Ares.Common
{
    /// <summary>
    /// A class to parse the Portal sample data according to the extraction model.
    /// </summary>
    public class PortalSampleDataParser
    {
        /// <summary>
        /// Parses the sample data, and generates extraction model.
        /// </summary>
        /// <param name="extractionModel">An extraction model instance.</param>
        /// <param name="portalSampleRecords">A dictionary containing tray positions and sample records.</param>
        public void Parse(ExtractionProtocolModel extractionModel,
            Dictionary<int, SampleRecord> portalSampleRecords)
        {
            // Both arguments are checked before any position is changed, so invalid input leaves
            // the model untouched.
            Validations.NotNull(extractionModel, "extractionModel");
            Validations.NotNull(portalSampleRecords, "portalSampleRecords");

            // Dictionary keys are 1-based positions in the order of ExtractionPositions. For
            // example, key 3 fills the third position, and keys with no matching position are
            // ignored.
            int position = 1;
            foreach (ExtractionPosition extPosition in extractionModel.ExtractionPositions)
            {
                SampleRecord currentRecord;
                // Positions with no record keep their existing SampleID, IsInUse and KitBox; they
                // are not reset.
                if (portalSampleRecords.TryGetValue(position, out currentRecord))
                {
                    //assign sample id from the portal sample record
                    extPosition.SampleID = currentRecord.SampleID;

                    //mark position in use, since a sample record exists for it
                    extPosition.IsInUse = true;

                    extPosition.KitBox = CreateNewKitBox(currentRecord);
                }

                position++;
            }
        }

        /// <summary>
        /// A new KitBox is built for every record, so positions never share one instance.
        /// </summary>
        private KitBox CreateNewKitBox(SampleRecord sampleRecord)
        {
            KitBox newKitBox = new KitBox
            {
                CatalogNumber = sampleRecord.KitCatalogNumber,
                LotNumber = sampleRecord.KitLotNumber,
                ExpirationDate = sampleRecord.KitExpirationDate ?? default(System.DateTime),
            };

            return newKitBox;
        }

    }//End of PortalSampleDataParser class
}
