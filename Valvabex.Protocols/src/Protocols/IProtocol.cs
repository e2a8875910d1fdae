/*
 * Defines the protocol contract and its default serializable implementation, along with a factory,
 * a list with name lookup, and the flag and code-type enums. ProtocolFactory.GetFromCode validates
 * the name and code, builds a Protocol whose ID is derived from the name, and fills in its
 * metadata. ProtocolList.CreateFromResource calls the factory once for each string resource and
 * then overrides the owner and the baseline version. ProtocolList finds entries by exact name, and
 * ProtocolParameters stores dependent protocols as parameters keyed by name.
 */
using System;
using System.Collections.Generic;
using Valvabex.Generics;
using Valvabex.Metadata;
using System.Runtime.Serialization;
using Valvabex.Security;

namespace Valvabex.Protocols
{
    public interface IProtocol : IIdentifiableName, INameableForDisplay, ICodeContainer
    {
        ProtocolAttributes Attributes { get; }
        ProtocolType CodeType { get; }
        Valvabex.Metadata.Protocol MetaData { get; }
    }

    public interface IProtocolList : IList<IProtocol>
    {
        IProtocol this[string Name] { get; }
    }

    [DataContract(Namespace = "")]
    [KnownType(typeof(Valvabex.Metadata.Protocol))]
    public class Protocol : IProtocol, IIdentifiableName
    {
        private ProtocolAttributes m_Attributes;
        private ProtocolType m_CodeType;
        /// <summary>
        /// Each new Protocol starts with a random ID; both the copy constructor and ProtocolFactory
        /// replace it.
        /// </summary>
        private Guid m_ID = Guid.NewGuid();
        private string m_Name = string.Empty;
        private string m_DisplayName = string.Empty;
        private Valvabex.Metadata.Protocol m_MetaData = new Valvabex.Metadata.Protocol();
        private string m_Code = string.Empty;

        public Protocol()
        { }

        public Protocol(IProtocol ToCopy)
        {
            // A Protocol source keeps its ID. Any other IProtocol implementation gets an ID
            // derived from its own through GuidFactory.Rehash, keyed on the Protocol type.
            this.ID = ToCopy is Protocol ? ToCopy.ID : GuidFactory.Rehash(typeof(Protocol), ToCopy.ID);
            this.Name = ToCopy.Name;
            // This reads the public DisplayName and writes the field directly. When the source is
            // a Protocol with a blank display name, its getter returns Name, so the copy stores
            // that name explicitly.
            this.m_DisplayName = ToCopy.DisplayName;
            this.Attributes = ToCopy.Attributes;
            // MetaData is a class, so the copy and its source share one metadata object, and a
            // change made through either one is seen by both.
            this.MetaData = ToCopy.MetaData;
            this.Code = ToCopy.Code;
            this.CodeType = ToCopy.CodeType;
        }

        [DataMember(IsRequired = true)]
        public Guid ID { get { return m_ID; } set { m_ID = value; } }

        [DataMember(IsRequired = true)]
        public string Name
        {
            get { return m_Name; }

            set { m_Name = value; }
        }

        [DataMember(IsRequired = true)]
        public string DisplayName
        {
            // Falls back to Name when the stored display name is null, empty or whitespace: with
            // Name "Init" and a display name of "  ", this returns "Init".
            get { return string.IsNullOrWhiteSpace(m_DisplayName) ? Name : m_DisplayName; }
            set { m_DisplayName = value; }
        }

        [DataMember(IsRequired = true)]
        public ProtocolAttributes Attributes
        {
            get { return m_Attributes; }
            set { m_Attributes = value; }
        }

        [DataMember(IsRequired = true)]
        public Valvabex.Metadata.Protocol MetaData
        {
            get { return m_MetaData; }
            set { m_MetaData = value; }
        }

        [DataMember(IsRequired = true)]
        public string Code
        {
            get { return m_Code; }
            set { m_Code = value; }
        }

        [DataMember(IsRequired = true)]
        public ProtocolType CodeType
        {
            get { return m_CodeType; }
            set { m_CodeType = value; }
        }
    }

    public static class ProtocolFactory
    {
        public static IProtocol GetFromCode(string Name, string Description, string Code, ProtocolType CodeType, IdentifiableList SupportedIDList = null, ProtocolAttributes Attributes = ProtocolAttributes.Default, string DisplayName = null)
        {
            Valvabex.Generics.Validations.NotNullNorEmpty(Code, "Code");
            Validations.NotNullNorEmpty(Name, "Name");

            var result = new Valvabex.Protocols.Protocol();

            // The ID comes from GuidFactory.FromString on the IProtocol type and the name, and it
            // replaces the random ID set by the field initializer.
            result.ID = GuidFactory.FromString(typeof(IProtocol), Name);
            result.Name = Name;
            // A null DisplayName is stored as is, so the DisplayName getter then returns Name.
            result.DisplayName = DisplayName;
            result.Attributes = Attributes;
            result.MetaData.Description = Description;
            result.Code = Code;
            result.CodeType = CodeType;
            // These writes go through the Security object created by the metadata initializer. The
            // owner is a fresh Identity, which CreateFromResource later replaces.
            result.MetaData.Security.Modified = DateTime.UtcNow;
            result.MetaData.Security.Owner = new Identity();
            // Without a list, Versioning keeps whatever SupportedIDList it was constructed with.
            if (SupportedIDList != null) result.MetaData.Versioning.SupportedIDList = SupportedIDList;

            return result;
        }
    }

    [CollectionDataContract(Namespace = "")]
    [KnownType(typeof(Protocol))]
    public class ProtocolParameters : ParameterList
    {
        public void AddDependentProtocol(Protocol Dependent)
        {
            // The parameter carries the dependent's name and the Protocol object itself as its
            // value. A null Dependent throws NullReferenceException when Name is read.
            Add(new Parameter { Name = Dependent.Name, Value = Dependent });
        }
    }

    /// <summary>
    /// Each flag is a single power of two, so flags combine with bitwise OR. The named combinations
    /// and aliases below reuse those bits rather than adding new ones.
    /// </summary>
    [Flags()]
    [DataContract(Namespace = "")]
    public enum ProtocolAttributes
    {
        [EnumMember()]
        Default = 0x0,

        [EnumMember()]
        IsCodeElement = 0x1,

        [EnumMember()]
        IsServiceProtocol = 0x2,

        [EnumMember()]
        IsSystemProtocol = 0x4,

        [EnumMember()]
        IsProfilingDisabled = 0x8,

        [EnumMember()]
        IsInternalProtocol = 0x10,

        [EnumMember()]
        IsSyncTask = 0x20,

        [EnumMember()]
        IsDiscoveryRefresh = 0x40,

        [EnumMember()]
        IsIdleProtocol = 0x80,

        [EnumMember()]
        IsFavorite = 0x100,

        [EnumMember()]
        IsSmartProtocol = 0x200,

        [EnumMember()]
        IsFirmwareProtocol = 0x400,

        [EnumMember()]
        IsTracing = 0x1000,

        /// <summary>
        /// NonEditable is 0x2 | 0x4 = 0x6, and IsAutoSessionTermDisabled adds 0x80 to give 0x86.
        /// HasFlag on either is true only when every bit in it is set, so a service-only protocol
        /// (0x2) does not have NonEditable.
        /// </summary>
        NonEditable = IsServiceProtocol | IsSystemProtocol,
        IsAutoSessionTermDisabled = IsServiceProtocol | IsSystemProtocol | IsIdleProtocol,

        [EnumMember()]
        DisableAuditTrail = 0x2000,

        [EnumMember()]
        DisableModificationTest = 0x4000,

        [EnumMember()]
        ValidateProduct = 0x8000,

        [EnumMember()]
        NoAutomaticParameterUpdate = 0x10000,

        [EnumMember()]
        DebugStep = 0x20000,

        [EnumMember()]
        Customized = 0x40000,

        [EnumMember()]
        BuiltInForService = 0x80000,

        [EnumMember()]
        TestCode = 0x100000,

        [EnumMember()]
        Maintenance = 0x200000,

        [EnumMember()]
        CustomScriptProtocol = 0x400000,

        [EnumMember()]
        ReportProgress = 0x800000,

        [EnumMember()]
        Export = 0x1000000,

        [EnumMember()]
        InWorkflow = 0x2000000,

        [EnumMember()]
        Role = 0x4000000,

        [EnumMember()]
        QuickRead = 0x8000000,

        [EnumMember()]
        SDS = 0x10000000,

        [EnumMember()]
        VOLATILE = 0x20000000,

        [EnumMember()]
        BypassMotionInterlocks = 0x40000000,

        /// <summary>
        /// Other names callers give the flags above; they share the value of the flag they stand
        /// for and carry no EnumMember, so they serialize under that name.
        /// </summary>
        None = Default,
        Service = IsServiceProtocol,
        ServiceProtocol = IsServiceProtocol,
        UserService = IsServiceProtocol,
        System = IsSystemProtocol,
        SystemProtocol = IsSystemProtocol,
        ProductOffline = IsProfilingDisabled,
        InstrumentInternal = IsInternalProtocol,
        Private = IsInternalProtocol,
        SYNCHRONOUS = IsSyncTask,
        IsSynchronous = IsSyncTask,
        Instruments = IsDiscoveryRefresh,
        IDLE = IsIdleProtocol,
        ProductIdle = IsIdleProtocol,
        Favorite = IsFavorite,
        Favourite = IsFavorite,
        Smart = IsSmartProtocol,
        ProductFirmware = IsFirmwareProtocol,
        SYSTEMLEVEL = IsFirmwareProtocol,
        RelayValuationUpdate = IsFirmwareProtocol,
        StepTrace = IsTracing,
        PROFILING = IsTracing,
        StyledProtocol = IsCodeElement,
        TestConfiguration = TestCode,
        Protected = BuiltInForService,
        ExpectProductModification = ValidateProduct,
    }

    [DataContract(Namespace = "")]
    public enum ProtocolType
    {
        /// <summary>
        /// IronPython is the only distinct value, 0, so a ProtocolType that is never set reads as
        /// IronPython.
        /// </summary>
        [EnumMember()]
        IronPython,

        /// <summary>
        /// Names callers give IronPython code (sample-prep and process scripts are IronPython
        /// too); they share its value, so the engine runs them as IronPython.
        /// </summary>
        Python = IronPython,
        Process = IronPython,
        SamplePrep = IronPython,
    }

    [CollectionDataContract(Namespace = "")]
    [KnownType(typeof(Protocol))]
    public class ProtocolList : List<IProtocol>, IProtocolList
    {
        /// <summary>
        /// When TryGetByName finds no match, this throws an ArgumentException that names the
        /// protocol instead of returning null.
        /// </summary>
        public IProtocol this[string Name]
        {
            get
            {
                IProtocol _Result;

                if (TryGetByName(Name, out _Result)) return _Result;

                throw new ArgumentException(string.Format("Protocol '{0}' not found", Name));
            }
        }

        /// <summary>
        /// Scans the list in order and returns the first entry whose Name equals the argument under
        /// ordinal, case-sensitive comparison. With duplicate names the earliest added entry wins,
        /// and when nothing matches Found stays null.
        /// </summary>
        public bool TryGetByName(string Name, out IProtocol Found)
        {
            Found = null;

            foreach (var _Entrant in this)
            {
                if (_Entrant.Name == Name)
                {
                    Found = _Entrant;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates a ProtocolList with one Protocol for each string resource in TResource, with IDs based on the resource entry names.
        /// Description must be neither null nor empty and Owner must not be null.
        /// </summary>
        public static IProtocolList CreateFromResource<TResource>(ProtocolAttributes Attribute, string Description, Guid ClassID, Identity Owner, Generics.Attributes.SupportedVersion Version = null, ProtocolType CodeType = ProtocolType.IronPython)
        {
            Validations.NotNullNorEmpty(Description, "Description");
            Validations.NotNull(Owner, "Owner");

            var _Result = new ProtocolList();
            // Each string resource entry becomes one protocol, with its key used as the name and
            // display name and its value used as the code.
            var _Routines = ResourceUtils.GetAllStringValuesIn(typeof(TResource));

            foreach (var _Entry in _Routines.Keys)
            {
                // A new list for each entry keeps the protocols from sharing one SupportedIDList,
                // so editing one protocol's list leaves the others unchanged.
                Valvabex.Metadata.IdentifiableList _SDKClass = new Valvabex.Metadata.IdentifiableList();
                _SDKClass.Add(ClassID);

                // Description is a format string that takes the entry name as {0}: "Runs {0}" with
                // entry "Home" gives "Runs Home".
                var _Protocol = ProtocolFactory.GetFromCode(
                    Name: _Entry,
                    DisplayName: _Entry,
                    Description: string.Format(Description, _Entry),
                    Code: _Routines[_Entry],
                    CodeType: CodeType,
                    SupportedIDList: _SDKClass,
                    Attributes: Attribute);

                // A null Version is replaced by new SupportedVersion(false), and the Owner passed
                // in overwrites the empty Identity that GetFromCode set.
                _Protocol.MetaData.Versioning.SupportedBaselineVersion = Version == null ? new Valvabex.Generics.Attributes.SupportedVersion(false) : Version;
                _Protocol.MetaData.Security.Owner = Owner;

                _Result.Add(_Protocol);
            }

            return (_Result);
        }
    }
}
