using System;
using System.Runtime.Serialization;
using System.Linq;
using System.Reflection;

namespace Valvabex.Generics
{
	[DataContract(Namespace = "")]
	public class AssemblyRef : IValidate, IIdentifiableName
	{
		private string m_Name;

		[DataMember]
		public virtual string Path { get; set; }

		[DataMember]
		public virtual Guid ID { get; set; }

		[DataMember]
		public virtual string Name
		{
			get { return m_Name; }
			set
			{
				m_Name = value;
				// ID follows the runtime type and Name, so setting Name overwrites any ID, and a
				// blank name gives Guid.Empty. DataContract reads members alphabetically, so a
				// deserialized ID is replaced once Name arrives.
				ID = string.IsNullOrWhiteSpace(value) ? Guid.Empty : GuidFactory.FromString(GetType(), value);
			}
		}

		[DataMember]
		public virtual string ClassName { get; set; }

		[DataMember]
		public virtual object[] InitParameters { get; set; }

		/// <summary>
		/// Access assembly
		/// </summary>
		protected System.Reflection.Assembly ActiveAssembly;

		/// <summary>
		/// Return or set the assembly's path and filename
		/// </summary>
		protected virtual string FullPathName
		{
			get
			{
				// save the current path of the currently executing assembly
				if (string.IsNullOrWhiteSpace(Path))
					Path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

				string FullName = System.IO.Path.Combine(Path, Name);

				// Case-insensitive: "Plugin" becomes "Plugin.dll", while "Plugin.DLL" stays as it
				// is.
				return System.IO.Path.GetExtension(FullName).ToLower() != ".dll"
					? FullName + ".dll"
					: FullName;
			}
		}

		/// <summary>
		/// Validate that the assembly's full name exists
		/// </summary>
		public virtual void Validate()
		{
			Validations.NotNullNorEmpty(Name, "Filename");
			Validations.IsTrue(System.IO.File.Exists(FullPathName), string.Format("{0} is missing or inaccessible", FullPathName));
		}

		/// <summary>
		/// Returns whether the assembly has been loaded already
		/// </summary>
		public virtual bool IsLoaded
		{
			get { return Assemblies.IsLoaded(Name); }
		}

		/// <summary>
		/// Load assembly from its path and filename
		/// </summary>
		public virtual void Load()
		{
			if (null != ActiveAssembly)
				return;

			// Matches only when Name equals a loaded simple assembly name, without extension.
			if (IsLoaded)
			{
				ActiveAssembly = Assemblies.GetByName(Name);
				return;
			}

			// ensure validity
			Validate();

			// load this plugin dll
			ActiveAssembly = Assembly.LoadFile(FullPathName);
			Validations.NotNull(ActiveAssembly, "Assembly failed to load");
		}

		/// <summary>
		/// Creates an instance of a type from the active assembly, the type must be public on the assembly
		/// </summary>
		/// <param name="ToCreate"></param>
		/// <returns></returns>
		public virtual object Create(Type ToCreate)
		{
			Load();

			// InitParameters select the constructor; null selects the parameterless one.
			return Activator.CreateInstance(ToCreate, InitParameters);
		}

		/// <summary>
		/// Creates an instance of a type from the active assembly, the type must be public on the assembly
		/// </summary>
		/// <param name="TypeNameToCreate"></param>
		/// <returns></returns>
		public virtual object Create(string TypeNameToCreate)
		{
			Load();

			Type ToCreate = ActiveAssembly.GetType(TypeNameToCreate);
			ActiveAssembly.GetExportedTypes();
			Validations.NotNull(ToCreate, string.Format("Type '{0}' not found", TypeNameToCreate));

			return Create(ToCreate);
		}
	}
}
