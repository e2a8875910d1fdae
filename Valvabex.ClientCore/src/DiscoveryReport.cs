using System;
using System.Collections.Generic;
using Valvabex.Generics;
using Valvabex.Products;
using System.Text;

namespace Valvabex.ClientCore
{
    /// <summary>
    /// Class to encapsulate the product discovery results
    /// </summary>
    public class DiscoveryReport
    {
        /// <summary>
        /// Constructs a new instance
        /// </summary>
        /// <param name="dateTime">Update time</param>
        /// <param name="errors">Reported errors</param>
        /// <param name="devices">Devices discovered, NOTICE: this parameter is XML values</param>
        public DiscoveryReport(DateTime dateTime, IEnumerable<string> errors, IEnumerable<string> devices)
        {
            // Errors is kept as the given sequence and is enumerated again on each ErrorsFormated
            // read.
            Updated = dateTime;
            Errors = errors;
            // Convert XML to product
            var values = new List<ProductRuntimeProperties>();
            // Each entry is XML for one device; a null devices or a malformed entry throws, so the
            // report is never half built.
            foreach (var item in devices)
            {
                var device = Serialization.FromXML<ProductRuntimeProperties>(item);
                values.Add(device);
            }
            ProductRuntimeProperties = values;
        }

        /// <summary>
        /// When the update occured
        /// </summary>
        public DateTime Updated { get; }

        /// <summary>
        /// Errors reported
        /// </summary>
        public IEnumerable<string> Errors { get; }

        /// <summary>
        /// Full error message as a string
        /// </summary>
        public string ErrorsFormated
        {
            get
            {
                // An empty Errors still yields the "Details:" header line.
                var builder = new StringBuilder();
                builder.AppendLine("Details:");
                foreach (var item in Errors)
                {
                    builder.AppendLine(item);
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Products discovered
        /// </summary>
        public IEnumerable<ProductRuntimeProperties> ProductRuntimeProperties { get; }
        
    }
}
