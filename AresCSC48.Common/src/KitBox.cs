/*
 * Describes a kit box by catalog number, lot number and expiration date. The box can be copied, or
 * parsed from a barcode made of two six-character alphanumeric codes, a four-digit year, a dash
 * and a two-digit month.
 */
namespace Valvabex.Instruments.Ares
{
    using System;
    using System.Runtime.Serialization;
    using System.Text.RegularExpressions;

    [DataContract]
    public class KitBox
    {
        [DataMember]
        public string CatalogNumber { get; set; }

        [DataMember]
        public string LotNumber { get; set; }

        [DataMember]
        public DateTime ExpirationDate { get; set; }

        public KitBox DeepCopy()
        {
            return new KitBox
            {
                CatalogNumber = this.CatalogNumber,
                LotNumber = this.LotNumber,
                ExpirationDate = this.ExpirationDate
            };
        }

        public static bool TryParseBarcode(string barcode, out KitBox kitBox)
        {
            kitBox = null;
            try 
            {
                var groups = Regex.Match(barcode, @"^([a-zA-Z0-9]{6})([a-zA-Z0-9]{6})(\d{4})-(0[1-9]|1[012])$").Groups;
                // A failed match still reports five groups, all with empty values. int.Parse then
                // throws and the catch returns false, just as it does for a null barcode or for
                // year 0000.
                if (groups.Count != 5)
                    return false;
                
                kitBox = new KitBox
                {
                    CatalogNumber = groups[1].Value,
                    LotNumber = groups[2].Value,
                    ExpirationDate = new DateTime(int.Parse(groups[3].Value), int.Parse(groups[4].Value), 1)
                };
                // Moves the date from the first of the month to that month's last millisecond. For
                // example, a barcode ending "2024-06" gives 30 June 2024 23:59:59.999.
                kitBox.ExpirationDate = kitBox.ExpirationDate.AddMonths(1).AddMilliseconds(-1d);
            }
            catch
            {
                return false;
            }

            // valid barcode
            return true;
        }
    }
}
