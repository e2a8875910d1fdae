using Valvabex.CommunicationSyntax;
using Valvabex.Generics;
using Valvabex.Generics.CRC;
using Valvabex.Instruments.Contracts;
using Valvabex.Products;
using System;
using System.Reflection;
using System.IO;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Builds the IProduct description of an Ares instrument. GetAres writes the given name into
    /// the static TemplateName and ClassName, which SetupID and ClassID read, so both reflect the
    /// most recent GetAres call. The static constructor records the directory of the executing
    /// assembly as DefaultPathBins, which GetAres passes on as a runtime property together with the
    /// port, the assembly list and an alias.
    /// </summary>
    public static class AresProducts
    {
        public const string TemplateNameCSC = "AresCSC";
        static string TemplateName, ClassName;

        static string[] RuntimeAssemblies = new string[] { "AresCSC.Common",
            "AresCSC.InstrumentProxy", };
        static string[] RuntimeAssembliesFSC = new string[] { "AresCSC.Common",
            "AresCSC.InstrumentProxy", };
        static AresProducts()
        {
            var binPath = Assembly.GetExecutingAssembly().ManifestModule.FullyQualifiedName;
            DefaultPathBins = Path.GetDirectoryName(binPath);
        }

        public static Guid SetupID
        {
            get
            {
                // Before any GetAres call TemplateName is null, and string.Format gives ".Setup".
                string nameType = string.Format("{0}.{1}", TemplateName, "Setup");
                return GuidFactory.FromString(typeof(InstrumentProxy), nameType);
            }
        }

        public static Guid ClassID { get { return GuidFactory.FromString(typeof(IProductList), ClassName); } }
        public static string DefaultPathBins { get; set; }

        /// <summary>
        /// Changes the shared static names as a side effect. The port defaults to "USB". Properties
        /// and defaults come from fresh AresProperties and AresDefaultProperties instances.
        /// </summary>
        public static IProduct GetAres(string NamedAs, string WithPortName = "USB")
        {
            ClassName = TemplateName = NamedAs;
            Guid id = GuidFactory.FromString(typeof(IProduct), NamedAs);
            IProduct product;

            #region properties

            {
                product = new Product
                {
                    Name = NamedAs,
                    ClassID = ClassID,
                    ClassName = ClassName,
                    ID = id,
                    Attributes = ProductAttributes.System,
                };
                product.Properties.Merge(new AresProperties());
                product.DefaultProperties.Merge(new AresDefaultProperties());
                product.RuntimeProperties.Add(new Parameter { Name = "PortName", Value = WithPortName });
                product.RuntimeProperties.Add(new Parameter { Name = "Assemblies", Value = RuntimeAssemblies });
                product.RuntimeProperties.Add(new Parameter { Name = "DefaultPathBins", Value = DefaultPathBins });
                product.RuntimeProperties.Add(new Parameter { Name = "RuntimeAlias", Value = "Ares" });
            }
            #endregion

            return product;
        }
    }
}
