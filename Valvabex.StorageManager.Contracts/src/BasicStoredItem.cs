/*
 * Defines the serializable contracts of a storage manager. StoredItem wraps an object as XML
 * bytes, with a type ID derived from the type's full name. StoredItemList and StoredIDList hold
 * items and IDs keyed by Guid. Package bundles a StoredItemList that can be written to or read
 * from a file, and PackageFactory builds packages from such files or from Package subclasses found
 * in assemblies. EnumerationCriteria filters items or manifests by type, parent, owner, name
 * prefix and modification hour. StoredID tags can carry a LocalRef path, which
 * StoredItem.RetrieveLocally uses to read an item straight from disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Runtime.Serialization;
using System.ServiceModel;

namespace Valvabex.StorageManager.Contracts
{
	#region Importable Types
		#region Serialization Criteria
		[DataContract()]
		[KnownType(typeof(StoredID))]
		public class EnumerationCriteria : Generics.IValidate, Generics.IIdentifiable
		{
			/// <summary>
			/// Runs the parameterless constructor during static initialization, so Empty is the ID
			/// computed for a criteria object whose filters are all unset.
			/// </summary>
			private static Guid m_EmptyID = new EnumerationCriteria().ID;

			public static Guid Empty { get { return m_EmptyID; } }

			public EnumerationCriteria()
			{ }

			/// <summary>
			/// Passing Guid.Empty leaves the matching list null, and Matches and Validate treat a
			/// null list as no filter on that dimension.
			/// </summary>
			public EnumerationCriteria(Guid ParentID, Guid TypeID)
			{
				if (Guid.Empty != ParentID)
				{
					ParentIDs = new Metadata.IdentifiableList();
					ParentIDs.Add(ParentID);
				}
				if (Guid.Empty != TypeID)
				{
					TypeIDs = new Metadata.IdentifiableList();
					TypeIDs.Add(TypeID);
				}
			}

			/// <summary>
			/// Keys the type name the same way StoredItem.GetTypeID does, so TypeName must be a
			/// type's full name to match the TypeID of stored items.
			/// </summary>
			public EnumerationCriteria(Guid ParentID, string TypeName) : this(ParentID, Generics.GuidFactory.FromString(typeof(StoredItem), TypeName))
			{ }

			/// <summary>
			/// A null Parent or a blank TypeName becomes Guid.Empty, so that filter is left unset
			/// rather than matching an empty ID.
			/// </summary>
			public EnumerationCriteria(StoredID Parent, string TypeName) : this((null == Parent) ? Guid.Empty: Parent.ID, string.IsNullOrWhiteSpace(TypeName) ? Guid.Empty : Generics.GuidFactory.FromString(typeof(StoredItem), TypeName))
			{ }

			public EnumerationCriteria(Guid ParentID) : this(ParentID, Guid.Empty)
			{ }

			public EnumerationCriteria(StoredID Parent) : this(Parent, (string)null)
			{ }

			/// <summary>
			/// The null literal cannot convert to Guid, so this resolves to the StoredID overload
			/// with no parent filter.
			/// </summary>
			public EnumerationCriteria(string TypeName) : this(null, TypeName)
			{ }

			/// <summary>
			/// Recomputed on every read from the XML serialization of the current members, so it
			/// changes whenever any filter changes and each read costs a serialization.
			/// </summary>
			public Guid ID { get { return Generics.GuidFactory.FromString(this.GetType(), Generics.Serialization.ToXML(this)); } }

			[DataMember]
			public Metadata.IdentifiableList TypeIDs { get; set; }
			[DataMember]
			public Metadata.IdentifiableList ParentIDs { get; set; }
			[DataMember]
			public Security.Identity Owner { get; set; }
			[DataMember]
			public string NamePrefix { get; set; }
			private DateTime? m_ModifiedAfter = null;
			[DataMember]
			public DateTime? ModifiedAfter
			{
				get { return m_ModifiedAfter; }
				set
				{
					// Null clears the bound; otherwise the time is truncated down to the hour, so
					// 10:37:15 becomes 10:00:00 and the lower bound is widened.
					if (!value.HasValue)
						m_ModifiedAfter = value;
					else m_ModifiedAfter = new DateTime(value.Value.Year, value.Value.Month, value.Value.Day, value.Value.Hour, 0, 0);
				}
			}
			private DateTime? m_ModifiedBefore = null;
			[DataMember]
			public DateTime? ModifiedBefore
			{
				get { return m_ModifiedBefore; }
				set
				{
					// Null clears the bound. For example, 10:37:15 becomes 11:00:00, 10:00:00.5
					// also becomes 11:00:00 because the tick check counts sub-seconds, and exactly
					// 10:00:00 stays.
					if (!value.HasValue)
						m_ModifiedBefore = value;
					// Rounded up to the hour, so the bound still covers the moment given
					else m_ModifiedBefore = new DateTime(value.Value.Year, value.Value.Month, value.Value.Day, value.Value.Hour, 0, 0).AddHours(value.Value.TimeOfDay.Ticks % TimeSpan.TicksPerHour == 0 ? 0 : 1);
				}
			}

			/// <summary>
			/// Identifies whether the specified StoredItemManifest should be included, based on these enumeration criteria values.
			/// </summary>
			/// <param name="Manifest">A StoredItemManifest to examine.</param>
			/// <returns>True if the manifest meets the inclusion criteria; otherwise, false.</returns>
			public bool Matches(StoredItemManifest Manifest)
			{
				// Validation runs first, so criteria with no usable filter throw instead of
				// matching every manifest.
				this.Validate();
				Generics.Validations.NotNull(Manifest, "Manifest");
				// An empty list counts as no filter, the same as null.
				if (null != this.TypeIDs && this.TypeIDs.Count > 0 && !this.TypeIDs.Contains(Manifest.TypeID))
					return false;
				if (null != this.ParentIDs && this.ParentIDs.Count > 0 && !this.ParentIDs.Contains(Manifest.ParentID))
					return false;
				// Compares through the != operator of Security.Identity.
				if (null != this.Owner && Manifest.Owner != this.Owner)
					return false;
				if (!string.IsNullOrEmpty(this.NamePrefix))
				{
					if (string.IsNullOrEmpty(Manifest.Name))
						return false;
					// Compares only the first NamePrefix.Length characters, case-sensitive and
					// culture-aware. With prefix "Rep", "Report" matches and "report" does not.
					if (0 != string.Compare(Manifest.Name, 0, this.NamePrefix, 0, this.NamePrefix.Length))
						return false;
				}
				// A manifest with no modification time (DateTime.MinValue) skips both date bounds
				// and can still match, unlike the StoredItem overload below.
				if (Manifest.TimeModified > DateTime.MinValue)
				{
					if (this.ModifiedAfter.HasValue)
						if (Manifest.TimeModified < this.ModifiedAfter.Value)
							return false;
					if (this.ModifiedBefore.HasValue)
						if (Manifest.TimeModified > this.ModifiedBefore.Value)
							return false;
				}
				return true;
			}

			/// <summary>
			/// Identifies whether the specified Item StoredItem should be included, based on these enumeration criteria values.
			/// </summary>
			/// <param name="Item">A StoredItem for which to test against the current criteria set.</param>
			/// <returns>True if the Item meets the inclusion criteria; otherwise, false.</returns>
			public bool Matches(StoredItem Item)
			{
				// Same filter order as the manifest overload, except the date bounds are applied
				// unconditionally.
				this.Validate();
				Generics.Validations.NotNull(Item, "Item");
				if (null != this.TypeIDs && this.TypeIDs.Count > 0 && !this.TypeIDs.Contains(Item.TypeID))
					return false;
				if (null != this.ParentIDs && this.ParentIDs.Count > 0 && !this.ParentIDs.Contains(Item.ParentID))
					return false;
				if (null != this.Owner && Item.Owner != this.Owner)
					return false;
				if (!string.IsNullOrEmpty(this.NamePrefix))
				{
					if (string.IsNullOrEmpty(Item.Name))
						return false;
					if (0 != string.Compare(Item.Name, 0, this.NamePrefix, 0, this.NamePrefix.Length))
						return false;
				}
				if (this.ModifiedAfter.HasValue)
					if (Item.TimeModified < this.ModifiedAfter.Value)
						return false;
				if (this.ModifiedBefore.HasValue)
					if (Item.TimeModified > this.ModifiedBefore.Value)
						return false;
				return true;
			}

			/// <summary>
			/// Validates whether the current EnumerationCriteria are valid and can be used for retrieving.
			/// </summary>
			public void Validate()
			{
				// At least one of these must be set: a non-empty TypeIDs, a non-empty ParentIDs,
				// an Owner, or a NamePrefix of three or more characters. Date bounds alone or a
				// prefix such as "ab" throw.
				if ((null == this.TypeIDs || this.TypeIDs.Count == 0) && (null == this.ParentIDs || this.ParentIDs.Count == 0) && null == this.Owner && (null == this.NamePrefix || this.NamePrefix.Length < 3))
					throw new ArgumentException("Invalid Enumeration Criteria: some filters must be set");
			}

			/// <summary>
			/// Owner is not included in this text, and reading ID here triggers a full
			/// serialization.
			/// </summary>
			public override string ToString()
			{
				StringBuilder Output = new StringBuilder();
				Output.AppendFormat("Criteria '{0}': ", this.ID);
				if (null != TypeIDs)
				{
					string Line = "TypeIDs: ";
					foreach (Guid id in this.TypeIDs)
						Line += id + " ";
					// Trim drops the trailing space left by the loop before the separator is
					// added.
					Line = Line.Trim() + "; ";
					Output.Append(Line);
				}
				if (null != ParentIDs)
				{
					string Line = "ParentIDs: ";
					foreach (Guid id in this.ParentIDs)
						Line += id + " ";
					Line = Line.Trim() + "; ";
					Output.Append(Line);
				}
				if (!string.IsNullOrWhiteSpace(this.NamePrefix))
					Output.AppendFormat("Prefix: {0}; ", this.NamePrefix);
				if (this.ModifiedAfter.HasValue) 
					Output.AppendFormat("After: {0}; ", this.ModifiedAfter.Value);
				if (this.ModifiedBefore.HasValue)
					Output.AppendFormat("Before: {0}; ", this.ModifiedBefore.Value);

				return Output.ToString();
			}
		}
		#endregion
		#region Packaging Support Classes
		/// <summary>
		/// An empty namespace keeps the serialized element names unqualified.
		/// </summary>
		[DataContract( Namespace = "")]
		public class Package
		{
			[DataMember]
			public Guid ParentContext { get; set; }
			[DataMember]
			public string Name { get; set; }
			[DataMember]
			public string Version { get; set; }
			[DataMember(IsRequired = false)]
			public string ClassName { get; set; }

			/// <summary>
			/// Version comes from the assembly defining the runtime type, so a subclass in another
			/// assembly reports that assembly's version.
			/// </summary>
			public Package()
			{
				this.Name = "Default";
				this.Version = this.GetType().Assembly.GetName().Version.ToString();
			}

			/// <summary>
			/// Parent must not be null; only its ID is kept, as the context stamped onto items by
			/// Add.
			/// </summary>
			public Package(Generics.IIdentifiable Parent) : this()
			{
				this.ParentContext = Parent.ID;
			}

			/// <summary>
			/// Loads a serialized package from a secure ISP-built file.
			/// </summary>
			/// <param name="PackageFilename">Path and filename of the package to load.</param>
			/// <param name="PassPhrase">Unique identifier (password) to generate a key for decrypting the source file.</param>
			/// <returns></returns>
			public static Package FromFile(string PackageFilename, string PassPhrase = null)
			{
				// The file's existence is checked before any deserialization is attempted.
				Generics.Validations.IsTrue(System.IO.File.Exists(PackageFilename), "Invalid or inaccessible package filename");
				// Wrapping the deserialized object in the copy constructor returns a plain Package
				// that shares the same Items list.
				Package P = new Package(Generics.Serialization.FromFile<Package>(PackageFilename, PassPhrase));
				P.ParentContext = P.ParentContext;
				return P;
			}

			/// <summary>
			/// Does not chain to the parameterless constructor, so Name and Version come only from
			/// ToCopy. Items is shared by reference, not duplicated.
			/// </summary>
			public Package(Package ToCopy)
			{
				this.ParentContext = ToCopy.ParentContext;
				this.Name = ToCopy.Name;
				this.Version = ToCopy.Version;
				this.Items = ToCopy.Items;
				this.ClassName = ToCopy.ClassName;
			}

			/// <summary>
			/// Overrideable
			/// </summary>
			public virtual void Create()
			{ }

			[DataMember]
			public StoredItemList Items { get; set; }

			/// <summary>
			/// Builds a new list on each read from the keys of Items, which Add creates lazily.
			/// </summary>
			public Metadata.IdentifiableList IDs
			{
				get
				{
					Metadata.IdentifiableList Output = new Metadata.IdentifiableList();
					foreach (Guid ID in this.Items.Keys)
						Output.Add(ID);
					return Output;
				}
			}

			public void Add(IStoredItem ToAdd)
			{
				// A set ParentContext overwrites the item's own ParentID, so every item added to a
				// context package gets the same parent.
				if (this.ParentContext != Guid.Empty)
					ToAdd.ParentID = this.ParentContext;
				if (this.Items == null)
					this.Items = new StoredItemList();
				// StoredItemList.Add rejects null items and empty IDs, and the dictionary throws
				// on a duplicate ID.
				this.Items.Add(ToAdd);
			}

			public void Serialize(out string Filename, string TargetPath = "", string TargetExtension = "", bool IncludeVersion = true, string PassPhrase = null)
			{
				Filename = "";
				if (string.Empty != TargetPath)
					TargetPath += @"\";
				StringBuilder NameBuilder = new StringBuilder(TargetPath);
				NameBuilder.Append(this.Name);
				if (IncludeVersion)
				{
					NameBuilder.Append("_v");
					NameBuilder.Append(this.Version.Replace(".", "-"));
				}
				NameBuilder.Append(string.IsNullOrEmpty(TargetExtension) ? ".package" : TargetExtension);
				Filename = NameBuilder.ToString();

				Generics.Serialization.ToFile(Filename, this, PassPhrase);
			}

			/// <summary>
			/// Keeps the given objects whose ID is a key in Items, and returns null rather than an
			/// empty sequence when none match.
			/// </summary>
			public IEnumerable<Generics.IIdentifiable> Intersection(IEnumerable<Generics.IIdentifiable> Identifiables)
			{
				List<Generics.IIdentifiable> Output = new List<Generics.IIdentifiable>();
				foreach (Generics.IIdentifiable Temporal in Identifiables)
					if (this.Items.ContainsKey(Temporal.ID))
						Output.Add(Temporal);
				return Output.Count == 0 ? null : Output;
			}
		}

		/// <summary>
		/// The implicit base constructor call still sets Name to "Default" and Version from the
		/// subclass's assembly.
		/// </summary>
		[DataContract(Namespace = "")]
		public abstract class ProductPackage : Package
		{
			private Products.IProduct m_Product = null;
			/// <summary>
			/// Held apart from ParentContext, so it does not affect the parent stamped by Add.
			/// </summary>
			private Guid m_ParentID = System.Guid.Empty;

			protected ProductPackage(Products.IProduct Product, Nullable<Guid> ParentID = null)
			{
				this.m_Product = Generics.Validations.NotNull(Product, "Product");
				if (ParentID.HasValue)
					this.m_ParentID = ParentID.Value;
			}

			public Products.IProduct Product
			{
				get { return m_Product; }
				protected set { m_Product = value; }
			}

			/// <summary>
			/// Never returns null; an unset parent reads as Guid.Empty. Assigning null leaves the
			/// current value unchanged.
			/// </summary>
			public Guid? ParentID
			{
				get
				{
					return this.m_ParentID;
				}
				protected set
				{
					if (value.HasValue)
						this.m_ParentID = value.HasValue ? value.Value : Guid.Empty;
				}
			}

			/// <summary>
			/// Forwards to StoredItemList.Populate, which serializes ToStore into a new StoredItem
			/// under ParentID.
			/// </summary>
			protected void Populate(StoredItemList Container, Generics.INameable ToStore, Guid ParentID, StoredItemAttributes Attributes = StoredItemAttributes.Default)
			{
				Container.Populate(ToStore, ParentID, Attributes);
			}

			protected void Populate<TEnumerable>(StoredItemList Container, IEnumerable<TEnumerable> Collection, Guid ParentID, StoredItemAttributes Attributes = StoredItemAttributes.Default) where TEnumerable : Generics.IIdentifiableName
			{
				Container.Populate<TEnumerable>(Collection, ParentID, Attributes, null);
			}
		}

		public static class PackageFactory
		{
			private static log4net.ILog m_Log = Generics.Log.Initialize();

			public enum PackageFormats
			{
				Unknown		= 0X0000,
				Serialized	= 0X0001,
				Assembly	= 0X0002
			}

			/// <summary>
			/// Each file is classified by the explicit Format, or, when Format is Unknown, by a
			/// case-insensitive ".package" or ".dll" suffix; other files are skipped. Serialized
			/// files are deserialized with PassPhrase. Assemblies are scanned for subclasses of
			/// TPackageType, and each accepted type is instantiated, built through Create and added
			/// as a plain Package copy.
			/// </summary>
			public static Dictionary<string, Package> Create<TPackageType>(string[] Filenames, string PassPhrase = null, PackageFormats Format = PackageFormats.Unknown) where TPackageType : Package
			{
				Dictionary<string, Package> Output = new Dictionary<string, Package>();
				foreach (string Filename in Filenames)
				{
					if (Format == PackageFormats.Serialized || (Format == PackageFormats.Unknown && Filename.ToLower().EndsWith(".package")))
					{
						Package P = Package.FromFile(Filename, PassPhrase);
						// A name already in the output gets "." plus a new Guid appended, so
						// duplicate package names add entries instead of throwing.
						Output.Add(Output.ContainsKey(P.Name) ? P.Name + "." + Guid.NewGuid() : P.Name, P);
					}
					else if (Format == PackageFormats.Assembly || (Format == PackageFormats.Unknown && Filename.ToLower().EndsWith(".dll")))
					{
						System.Reflection.Assembly Assemblage = System.Reflection.Assembly.LoadFrom(Filename);
						foreach (Type T in Assemblage.GetTypes())
						{
							// IsSubclassOf excludes TPackageType itself, so only derived types are
							// considered.
							if (T.IsSubclassOf(typeof(TPackageType)))
							{
								// A type without ExportedContainer attributes is skipped.
								var Attributes = Generics.Attributes.AttributeFactory.GetForType<Generics.Attributes.ExportedContainer>(T);
								if (null != Attributes)
								{
									bool CanCreate = true;
									string ClassName = null;
									// Any InternalOnly attribute blocks creation, every Deprecated
									// one logs a warning, and the last Label other than "Default"
									// becomes ClassName.
									foreach (Generics.Attributes.ExportedContainer A in Attributes)
									{
										if (A.InternalOnly)
											CanCreate = false;
										if (A.Deprecated)
											m_Log.WarnFormat("Deprecated package '{0}'", T.Name);
										if (!string.IsNullOrWhiteSpace(A.Label) && "Default" != A.Label)
											ClassName = A.Label;
									}
									if (CanCreate)
									{
										// Activator.CreateInstance(Type) needs a public
										// parameterless constructor on the type.
										TPackageType Instance = (TPackageType)Activator.CreateInstance(T);
										Instance.Create();
										Instance.ClassName = ClassName;
										// Stores a plain Package copy keyed by type name, which
										// shares the instance's Items but not its subclass
										// behaviour.
										Output.Add(Output.ContainsKey(T.Name) ? T.Name + "." + Guid.NewGuid() : T.Name, new Package(Instance));
										m_Log.InfoFormat("Package '{0}' initialized successfully from {1}", T.Name, Filename);
									}
								}
							}
						}
					}
				}
				return Output;
			}

			public static Dictionary<string, Package> Create<TPackageType>(string Path, string Filter = "*.dll", System.IO.SearchOption Options = System.IO.SearchOption.AllDirectories)  where TPackageType : Package
			{
				// Searches recursively by default and passes no pass phrase or format, so files
				// are classified by extension and read unencrypted.
				return Create<TPackageType>(System.IO.Directory.GetFiles(Path, Filter, Options));
			}
		}

		[DataContract( Namespace = "")]
		public class Patch : Generics.IValidate
		{
			[DataMember]
			public string Name { get; set; }
			[DataMember]
			public string Description { get; set; }

			#region IValidateable Members

			public void Validate()
			{
				// Name must be neither null nor empty.
				Generics.Validations.NotNullNorEmpty(this.Name, "Name");
			}

			#endregion
		}
		#endregion

		#region Storage Management Information
		[DataContract()]
		public class StorageInfo : ICloneable
		{
			/// <summary>
			/// Types starts as an empty list so Merge and TryRegisterTypeFor can use it directly.
			/// </summary>
			public StorageInfo()
			{
				this.Types = new StoredIDList();
			}

			public StorageInfo(StoredIDList KnownTypes) : this()
			{
				this.Types.Merge(KnownTypes);
			}

			[DataMember]
			public string[] Volumes { get; set; }

			[DataMember]
			public StoredIDList Types { get; set; }

			/// <summary>
			/// [Optional] A string identifying the name of the storage provider, such as 'Default' or 'Provenance', etc.
			/// </summary>
			[DataMember(IsRequired=false)]
			public string StorageProviderName { get; set; }

			/// <summary>
			/// [Optional] A string identifying the specific location of the storage provider information, such as C:\ or SomeWebServiceAddress, etc.
			/// </summary>
			[DataMember(IsRequired=false)]
			public string StorageProviderLocation { get; set; }

			/// <summary>
			/// A shallow copy: the Volumes array and the Types dictionary are shared with the
			/// clone.
			/// </summary>
			public object Clone()
			{
				return this.MemberwiseClone();
			}

			/// <summary>
			/// Registers a type once per TypeID. The StoredID constructor generates a random ID,
			/// which the initializer then replaces with TypeID.
			/// </summary>
			public void TryRegisterTypeFor(IStoredItem Item)
			{
				if (this.Types.ContainsKey(Item.TypeID))
					return;
				this.Types.Add(new StoredID(Item.TypeName) { ID = Item.TypeID });
			}
		}

		[DataContract]
		public class StorageVolumeParameters
		{
			public StorageVolumeParameters(string VolumeName)
			{
				this.Name = VolumeName;
			}

			public StorageVolumeParameters() : this("")
			{ }

			/// <summary>
			/// The setter is private, so Name is set only by a constructor or by deserialization.
			/// </summary>
			[DataMember]
			public string Name { get; private set; }
		}
		#endregion

		#region Items
		[DataContract()]
		[KnownType(typeof(StoredID))]
		[KnownType(typeof(Generics.ParameterList))]
		public class StoredItem : StoredID, IStoredItem, ICloneable
		{
			/// <summary>
			/// True only when the ID carries a LocalRef tag and a file exists at that path.
			/// LocalRef is set to the tag value even when the file is missing.
			/// </summary>
			public static bool IsRetrievableLocally(IStoredID ToRetrieveID, out string LocalRef)
			{
				LocalRef = null;
				if (null == ToRetrieveID || null == ToRetrieveID.Tags)
					return false;
				Generics.IParameter parameter;
				if (!ToRetrieveID.Tags.TryGetValue(TagNameLocalRef, out parameter))
					return false;
				LocalRef = parameter.AsString;
				if (!System.IO.File.Exists(LocalRef))
					return false;
				return true;
			}

			/// <summary>
			/// Throws AccessViolationException when the item is not retrievable locally; otherwise
			/// the file is deserialized as a StoredItem without a pass phrase.
			/// </summary>
			public static IStoredItem RetrieveLocally(IStoredID ToRetrieveID)
			{
				string LocalRef;
				if (!StoredItem.IsRetrievableLocally(ToRetrieveID, out LocalRef))
					throw new AccessViolationException();
				return Generics.Serialization.FromFile<StoredItem>(LocalRef);
			}

			/// <summary>
			/// The base StoredID constructor has already assigned a random ID and an empty tag
			/// list.
			/// </summary>
			public StoredItem() : this(new Security.Identity())
			{ }

			public StoredItem(Security.Identity owner)
			{
				m_Modified = m_Created = DateTime.Now;
				this.Owner = owner;
			}

			/// <summary>
			/// UpdateData may replace the random ID and the name with those of ToStore.
			/// </summary>
			public StoredItem(object ToStore, StoredItemAttributes DataAttributes = StoredItemAttributes.Default)
				: this()
			{
				UpdateData(ToStore, DataAttributes);
			}

			/// <summary>
			/// Builds a reference entry with no Data. Its ID and Name come from ToStoreID, but its
			/// tags start empty, since they are not copied.
			/// </summary>
			public StoredItem(IStoredID ToStoreID, Type ReferencingType, StoredItemAttributes DataAttributes = StoredItemAttributes.Default)
				: this()
			{
				Generics.Validations.NotNull(ToStoreID, "ToStoreID").Validate();
				this.Attributes	= DataAttributes;
				this.Data		= null;
				// For a plain StoredItem this equals GetTypeID(ReferencingType); a subclass keys
				// on its own type instead.
				this.TypeID		= Generics.GuidFactory.FromString(this.GetType(), ReferencingType.FullName);
				this.TypeName	= ReferencingType.FullName;
				this.ID			= ToStoreID.ID;
				this.Name		= ToStoreID.Name;
				m_Modified = m_Created = DateTime.Now;
			}

			public StoredItem(object ToStore, Guid ParentID, StoredItemAttributes DataAttributes = StoredItemAttributes.Default)
				: this(ToStore, DataAttributes)
			{
				this.ParentID = ParentID;
			}

			/// <summary>
			/// Deserializes the item's data and returns a reference to the relevant managed object.
			/// </summary>
			/// <typeparam name="TDeserialized">Type of the managed object to deserialize into.</typeparam>
			/// <returns>A managed object reference to the encapsulated item data.</returns>
			public TDeserialized As<TDeserialized>()
			{
				// Data is checked before any attempt to deserialize.
				Generics.Validations.NotNull(this.Data,
					string.Format("{0} data is invalid or missing", typeof(TDeserialized).Name),
					true);
				// Tries the XML form first and falls back to the packed UTF-8 text form, the two
				// encodings UpdateData can produce.
				try
				{
					return Generics.Serialization.FromXML<TDeserialized>(this.Data);
				}
				catch
				{
					return Generics.Compression.UnpackVolatile<TDeserialized>(Encoding.UTF8.GetString(this.Data), false);
				}
			}

			public void UpdateData(object ToStore)
			{
				UpdateData(ToStore, StoredItemAttributes.Default);
			}

			/// <summary>
			/// Serializes ToStore into Data and refreshes the type, ID, name and timestamps from
			/// it.
			/// </summary>
			public void UpdateData(object ToStore, StoredItemAttributes DataAttributes)
			{
				Generics.Validations.NotNull(ToStore, "ToStore");
				// Attributes is assigned before serialization, so it changes even if this call
				// then throws.
				this.Attributes = DataAttributes;

				byte[] RawData = null;
				try
				{
					// Only OutOfMemoryException triggers the packed fallback; any other
					// serialization error propagates to the caller.
					RawData = Generics.Serialization.ToXMLBytes(ToStore);
				}
				catch (OutOfMemoryException)
				{
					try
					{
						RawData = Encoding.UTF8.GetBytes(Generics.Compression.PackVolatile(ToStore));
					}
					catch (Exception)
					{ }
				}

				// Reached with null only when the fallback also failed.
				if (null == RawData)
					throw new ArgumentException("Invalid object type, must be a data contract", "ToStore");
				this.Data = RawData;

				this.TypeName = ToStore.GetType().FullName;
				// Keys on this item's runtime type, so for a plain StoredItem it matches
				// GetTypeID(ToStore.GetType()).
				this.TypeID = Generics.GuidFactory.FromString(this.GetType(), this.TypeName);
				// ID and Name are overwritten only when ToStore implements these interfaces;
				// otherwise the previous values stay.
				if (ToStore is Generics.IIdentifiable)
					this.ID = (ToStore as Generics.IIdentifiable).ID;
				if (ToStore is Generics.INameable)
					this.Name = (ToStore as Generics.INameable).Name;
				// TimeCreated is reset along with TimeModified on every update.
				m_Modified = m_Created = DateTime.Now;
			}

			/// <summary>
			/// Identifies whether the Data contents of the item can be deserialized into the managed type specified by TDeserializable.
			/// </summary>
			/// <typeparam name="TDeserialized">Type of managed code container to attempt to deserialize into.</typeparam>
			/// <returns>True if the data can be deserialized into the specified managed container; False otherwise.</returns>
			public bool Is<TDeserialized>()
			{
				try
				{
					return (null != Generics.Serialization.FromXML<TDeserialized>(Encoding.UTF8.GetString(this.Data)));
				}
				catch
				{
					return false;
				}
			}

			#region Data Members
			[DataMember]
			public StoredItemAttributes Attributes { get; set; }
			[DataMember]
			public byte[] Data { get; set; }
			[DataMember]
			public Guid TypeID { get; set; }
			/// <summary>
			/// Returns the Type ID specific to a given system type.
			/// </summary>
			/// <param name="ForType">System type for which to retrieve the Type ID.</param>
			/// <returns>A GUID identified for the specified managed type.</returns>
			public static Guid GetTypeID(Type ForType)
			{
				// Always keyed on StoredItem, matching the TypeID that UpdateData gives plain
				// StoredItem instances.
				return Generics.GuidFactory.FromString(typeof(StoredItem), ForType.FullName);
			}
			[DataMember]
			public string TypeName { get; set; }
			[DataMember]
			public Guid ParentID { get; set; }
			[DataMember]
			public Security.Identity Owner { get; set; }
			/// <summary>
			/// Both timestamps are also set by every constructor and by UpdateData.
			/// </summary>
			private DateTime m_Created = DateTime.Now;
			[DataMember]
			public DateTime TimeCreated { get { return m_Created; } set { m_Created = value; } }
			private DateTime m_Modified = DateTime.Now;
			[DataMember]
			public DateTime TimeModified { get { return m_Modified; } set { m_Modified = value; } }
			#endregion

			#region ICloneable Members

			/// <summary>
			/// A shallow copy: the Data array, Tags and Owner are shared with the clone.
			/// </summary>
			public object Clone()
			{
				return this.MemberwiseClone();
			}

			#endregion
		}

		[CollectionDataContract()]
		[KnownType(typeof(StoredItem))]
		public class StoredItemList : Dictionary<Guid, IStoredItem>, Generics.IValidate
		{
			/// <summary>
			/// A null list throws AccessViolationException, as does any entry that is not
			/// retrievable locally.
			/// </summary>
			public static StoredItemList RetrieveLocally(StoredIDList ToRetrieveIDs)
			{
				if (null == ToRetrieveIDs)
					throw new AccessViolationException();
				StoredItemList Output = new StoredItemList();
				foreach (var wItem in ToRetrieveIDs)
					Output.Add(StoredItem.RetrieveLocally(wItem.Value));
				return Output;
			}

			/// <summary>
			/// Items whose data does not deserialize as TDeserialized are left out; the ones kept
			/// are deserialized twice, once by Is and once by As.
			/// </summary>
			public TDeserialized[] As<TDeserialized>()
			{
				List<TDeserialized> Output = new List<TDeserialized>();
				foreach (var wItem in this.Values)
					if (wItem.Is<TDeserialized>())
						Output.Add(wItem.As<TDeserialized>());
				return Output.ToArray<TDeserialized>();
			}

			/// <summary>
			/// Rejects null items and empty IDs; the base Dictionary.Add throws on a duplicate ID,
			/// unlike StoredIDList.Add.
			/// </summary>
			public void Add(IStoredItem Item)
			{
				Generics.Validations.NotNull(Item, "Item");
				Generics.Validations.NotEmptyGuid(Item.ID, "Item.ID");
				base.Add(Item.ID, Item);
			}

			/// <summary>
			/// Stops at the first invalid item, and the items added before it remain.
			/// </summary>
			public void Add(IStoredItem[] Items)
			{
				Generics.Validations.NotNull(Items, "Items");
				foreach (IStoredItem item in Items)
					this.Add(item);
			}

			public void Validate()
			{
				foreach (IStoredItem Item in this.Values)
					Item.Validate();
			}

			/// <summary>
			/// The item is built with default attributes, and the requested ones are set
			/// afterwards.
			/// </summary>
			public void Populate(Generics.INameable ToStore, Guid ParentID, StoredItemAttributes Attributes = StoredItemAttributes.Default, Generics.IParameters Tags = null)
			{
				StoredItem Item = new StoredItem(ToStore, StoredItemAttributes.Default);
				Item.ParentID = ParentID;
				Item.Attributes = Attributes;
				// A protocol supplies the owner from its security metadata and also contributes
				// tags.
				if (ToStore is Protocols.IProtocol)
				{
					var Protocol = ToStore as Protocols.IProtocol;
					Item.Owner = Protocol.MetaData.Security.Owner;
					Item.PopulateTags(Protocol);
				}
				if (null != Tags)
					Item.Tags.Merge(Tags);
				this.Add(Item);
			}

			/// <summary>
			/// Each element's extra tags are looked up by the element itself in TagsByItem, and a
			/// missing entry leaves Tags null so nothing is merged.
			/// </summary>
			public void Populate<TEnumerable>(IEnumerable<TEnumerable> Collection, Guid ParentID, StoredItemAttributes Attributes = StoredItemAttributes.Default, StoredItemTagList TagsByItem = null) where TEnumerable : Generics.IIdentifiableName
			{
				foreach (TEnumerable Enumerable in Collection)
				{
					Generics.ParameterList Tags = null;
					if (null != TagsByItem)
						TagsByItem.TryGetValue(Enumerable, out Tags);
					this.Populate(Enumerable, ParentID, Attributes, Tags);
				}
			}
		}
		#endregion
		#region IDs
		[DataContract()]
		public class StoredID : IStoredID
		{
			/// <summary>
			/// Tag name whose value is the local file path read by StoredItem.IsRetrievableLocally.
			/// </summary>
			public const string TagNameLocalRef = "LocalRef";

			/// <summary>
			/// Every new ID is random and has an empty tag list, unless a caller overwrites them.
			/// </summary>
			public StoredID()
			{
				this.ID = Guid.NewGuid();
				this.Tags = new Generics.ParameterList();
			}

			public StoredID(string Name)
				: this()
			{
				this.Name = Name;
			}

			/// <summary>
			/// Shares the item's tag list rather than copying it.
			/// </summary>
			public StoredID(IStoredItem Item)
				: this(Item.Name)
			{
				this.ID		= Item.ID;
				this.Tags	= Item.Tags;
			}

			/// <summary>
			/// Does not chain to the parameterless constructor, so Name stays null. Tags hold only
			/// a LocalRef built from the provider location for ItemID.
			/// </summary>
			public StoredID(StorageInfo Info, Guid ItemID)
			{
				Generics.Validations.NotNull(Info, "Info");
				Generics.Validations.NotEmptyGuid(ItemID, "ItemID");
				this.ID = ItemID;
				this.Tags = new Generics.ParameterList();
				this.Tags.AddOrReplace(new Generics.Parameter { Name = TagNameLocalRef, Value = ItemID.GetLocalReference(Info.StorageProviderLocation) });
			}

			#region Data Members
			[DataMember]
			public Guid ID { get; set; }
			[DataMember]
			public string Name { get; set; }
			[DataMember]
			public Generics.ParameterList Tags { get; set; }
			#endregion

			#region IValidateable Members

			public void Validate()
			{
				// ID must not be Guid.Empty.
				Generics.Validations.NotEmptyGuid(this.ID, "ID");
			}

			#endregion
		}

		/// <summary>
		/// Maps an object to extra tags, which StoredItemList.Populate merges into that object's
		/// stored item.
		/// </summary>
		public class StoredItemTagList : Dictionary<Generics.IIdentifiable, Generics.ParameterList>
		{ }


		[CollectionDataContract()]
		[KnownType(typeof(StoredID))]
		public class StoredIDList : Dictionary<Guid, IStoredID>, Generics.IValidate
		{
			public StoredIDList()
			{ }

			/// <summary>
			/// Duplicates are skipped by Add, keeping the first ID seen.
			/// </summary>
			public StoredIDList(IEnumerable<IStoredID> ToPopulateWith) : this()
			{
				foreach (IStoredID Identifier in Generics.Validations.NotNull(ToPopulateWith, "ToPopulateWith"))
					this.Add(Identifier);
			}

			/// <summary>
			/// Uses Dictionary.Add directly, so a repeated Guid throws. Each entry's name is its
			/// Guid text.
			/// </summary>
			public StoredIDList(IEnumerable<Guid> IDs)
			{
				foreach (Guid ID in Generics.Validations.NotNull(IDs, "IDs"))
					this.Add(ID, new StoredID(ID.ToString()) { ID = ID });
			}

			/// <summary>
			/// Adds a LocalRef tag to each entry's existing Tags, so the entries in Other are
			/// changed too, since both lists share the same IStoredID objects.
			/// </summary>
			public StoredIDList (StoredIDList Other, StorageInfo Info)
			{
				foreach (KeyValuePair<Guid, IStoredID> Entry in Other)
				{
					Entry.Value.Tags.AddOrReplace(new Generics.Parameter() { Name = StoredID.TagNameLocalRef, Value = Entry.Key.GetLocalReference(Info.StorageProviderLocation) });
					base.Add(Entry.Key, Entry.Value);
				}
			}

			public void Merge(StoredIDList Other)
			{
				// Differs from MergeAndReplace only in passing false as the replace flag.
				Generics.CloneFactory.MergeDictionary(this, Other, false);
			}

			/// <summary>
			/// Identifies the items in Other and adds or replaces them in this dictionary.
			/// </summary>
			/// <param name="Other"></param>
			public void MergeAndReplace(StoredIDList Other)
			{
				Generics.CloneFactory.MergeDictionary(this, Other, true);
			}

			/// <summary>
			/// Silently ignores an ID that is already present.
			/// </summary>
			public void Add(IStoredID Item)
			{
				if (!this.ContainsKey(Item.ID))
					base.Add(Item.ID, Item);
			}

			public void Validate()
			{
				// Throws at the first entry whose ID is empty.
				foreach (IStoredID Item in this.Values)
					Item.Validate();
			}
		}
		#endregion
	#endregion
}
