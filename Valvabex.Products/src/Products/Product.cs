/*
 * A product record: identity fields, a set of attribute flags and five parameter collections, all
 * exposed through data-contract members. The constructor fills every collection so that readers
 * such as PathBins can query RuntimeProperties right away. DataContractSerializer does not run
 * that constructor, so a deserialized Product has only what the data supplies. PathBins looks for
 * a binaries folder in the local registry, first under ClassName and then under the RuntimeAlias
 * runtime parameter. If neither gives a folder that exists, it falls back to the DefaultPathBins
 * runtime parameter. Validate checks only the ID.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Microsoft.Win32;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Generics.Extensions;

namespace Valvabex.Products
{
    /// <summary>
    /// Element type of IProductList; Product implements it.
    /// </summary>
    public interface IProduct : IIdentifiableName, IValidate
    {
        Guid ClassID { get; }
        string ClassName { get; }
        string PathBins { get; }
        ProductProperties Properties { get; }
        ProductRuntimeProperties RuntimeProperties { get; }
        ProductDefaultProperties DefaultProperties { get; }
        ProductSignatures Signatures { get; }
        ProductAttributes Attributes { get; }
    }

    [DataContract(Namespace="")]
    public class Product : IProduct
    {
        #region implementation of IIdentifiableName
        [DataMember]
        public Guid ClassID { get; set; }

        [DataMember]
        public string ClassName { get; set; }
               
        [DataMember]
        public Guid ID { get; set; }

        #region implementation of INameable
        private string m_Name = string.Empty;
        [DataMember]
        public string Name
        {
            // A null, empty or whitespace-only stored name reads back as the ID's string form,
            // e.g. "  " gives "00000000-0000-0000-0000-000000000000" for a new product, so the
            // getter never returns blank text.
            get { return (string.IsNullOrWhiteSpace(m_Name)) ? ID.ToString() : m_Name; }
            set { m_Name = value; }
        }

        public string PathBins
        {
            get
            {
                // Stays null when no registry lookup succeeds and no DefaultPathBins parameter
                // exists.
                string path = null;

                if (!string.IsNullOrWhiteSpace(ClassName)) // if one is set then try parameter
                {
                    path = GetPathBins(ClassName);

                    if (path != null)
                        return path;
                }

                IParameter realias;

                // RuntimeAlias is read straight from the runtime parameter list here, rather than
                // through the typed RuntimeAlias property.
                if (RuntimeProperties.TryGetValue("RuntimeAlias", out realias))
                    if (realias != null)
                    {
                        path = GetPathBins(realias.ToString());  // then try real alias parameter

                        if (path != null)
                            return path;
                    }

                IParameter paramPathBins;

                // Unlike the two registry results, this fallback is returned without checking that
                // the directory exists.
                if (RuntimeProperties.TryGetValue("DefaultPathBins", out paramPathBins))
                    path = paramPathBins.AsString;

                return path;
            }
        }
        #endregion

        #region implementation of IProduct
        [DataMember]
        public ProductAttributes Attributes { get; set; }

        [DataMember]
        public ProductProperties Properties{ get; set; }

        [DataMember]
        public ProductRuntimeProperties RuntimeProperties { get; set; }

        [DataMember]
        public ProductDefaultProperties DefaultProperties{ get; set; }

        [DataMember]
        public ProductSignatures Signatures { get; set; }
        #endregion
        #endregion

        #region private
        /// <summary>
        /// Opens the subkey called name under LocalRegistry.Instruments and reads its PathBins
        /// value. Returns the path only if that directory exists on disk. It returns null when the
        /// root key is missing, the subkey is missing, or the folder is absent.
        /// </summary>
        private string GetPathBins(string name)
        {
            using (RegistryKey reg = LocalRegistry.Instruments)
            {
                if (reg == null)
                    return null;
                using (RegistryKey group = reg.OpenSubKey(name))
                {
                    if (group != null)
                    {
                        string path = (string)group.GetValue("PathBins");
                        group.Close();

                        // Directory.Exists is false for a null path, so a missing PathBins value
                        // ends in null as well.
                        if (Directory.Exists(path))
                            return path;
                    }
                }
            }
            return null;
        }
        #endregion

        #region constructor
        /// <summary>
        /// Attributes starts at Default (0), meaning no flags are set.
        /// </summary>
        public Product()
        {
            Attributes = ProductAttributes.Default;
            Properties = new ProductProperties();
            RuntimeProperties = new ProductRuntimeProperties();
            DefaultProperties = new ProductDefaultProperties();
            Signatures = new ProductSignatures();
        }
        #endregion

        #region IValidateable

        public void Validate()
        {
            // Only the ID is required; name, class and collections are not checked.
            Validations.NotEmptyGuid(ID, "ID");
        }

        #endregion
    }
}
