namespace Valvabex.Instruments.Ares
{
    using System;
    using Communication;
    using static Communication.Structures.SetCurrent;
    using Generics;
    using Instruments.Ares;
    using Parameters;
    using Products;
    using Protocols;

    /// <summary>
    /// Supported products.
    /// </summary>
    public static class AresProducts
    {
        /// <summary>
        ///  Name of the instrument
        /// </summary>
        public const string TemplateName48 = "AresCSC48";

        /// <summary>
        /// DO NOT USE
        /// </summary>
        static string TemplateName;
        /// <summary>
        /// DO NOT USE
        /// </summary>
        static string ClassName;
        /// <summary>
        /// Assemblies loaded at run time.
        /// </summary>
        static string[] RuntimeAssemblies = { "AresCSC48.Common", "AresCSC48.InstrumentProxy" };
        /// <summary>
        /// Initializes the default binaries path.
        /// </summary>
        static AresProducts()
        {
            // The default binaries path is the folder holding this assembly's manifest module.
            // Hosts may overwrite it through the public setter before GetAres is called.
            DefaultPathBins = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.FullyQualifiedName);
        }
        /// <summary>
        /// Gets the instrument setup ID.
        /// </summary>
        public static Guid SetupID
        {
            // This reads the shared static TemplateName, so the ID depends on the last name passed
            // to GetAres. Before any call, the format gives ".Setup" with an empty name.
            get { var name = string.Format("{0}.Setup", TemplateName); return GuidFactory.FromString(typeof(InstrumentProxy), name); }
        }
        /// <summary>
        /// Gets the instrument's class ID. 
        /// </summary>
        public static Guid ClassID
        {
            // This reads the static ClassName last set by GetAres, so the result changes with the
            // most recent product requested.
            get { return GuidFactory.FromString(typeof(IProductList), ClassName); }
        }
        /// <summary>
        /// environment builds will have to override this.
        /// </summary>
        public static string DefaultPathBins { get; set; }
        /// <summary>
        /// returns an instance of the AresCSC48 product.
        /// </summary>
        /// <param name="NamedAs">Product name</param>
        /// <param name="WithPortName">Port name</param>
        /// <returns>The product</returns>
        public static IProduct GetAres(string NamedAs, string WithPortName = "USB")
        {
            // Both statics must be set before the initializer below runs, because the ClassID
            // getter reads ClassName.
            ClassName = TemplateName = NamedAs;

            IProduct product = new Product()
            {
                Name = NamedAs,
                ClassID = ClassID,
                ClassName = ClassName,
                ID = GuidFactory.FromString(typeof(IProduct), NamedAs),
                Attributes = ProductAttributes.Subscriber
            };
            // Properties get the calibration locations, while DefaultProperties get the full set
            // of motor and hardware defaults.
            product.Properties.Merge(new AresProperties());
            product.DefaultProperties.Merge(new AresDefaultProperties());
            product.RuntimeProperties.Add(new Parameter() { Name = "PortName", Value = WithPortName });
            // The same static array instance is handed to every product created here.
            product.RuntimeProperties.Add(new Parameter() { Name = "Assemblies", Value = RuntimeAssemblies });
            product.RuntimeProperties.Add(new Parameter() { Name = "DefaultPathBins", Value = DefaultPathBins });
            product.RuntimeProperties.Add(new Parameter() { Name = "RuntimeAlias", Value = "Ares" });
            return product;
        }
    }
}
