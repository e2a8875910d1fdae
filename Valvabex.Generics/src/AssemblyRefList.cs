/*
 * A serializable list of AssemblyRef items with lookup by Name; Load and Validate run on each item
 * in list order, so the first exception stops the rest.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Valvabex.Generics
{
	[KnownType(typeof(AssemblyRef))]
	[CollectionDataContract(Namespace = "")]
	public class AssemblyRefList : List<AssemblyRef>, IValidate
	{
		public AssemblyRef this[string ByFileName]
		{
			get
			{
				Validations.NotNullNorEmpty(ByFileName, "Invalid filename");
				return Find(item => { return item.Name == ByFileName; });
			}
		}

		public void Load()
		{
			foreach (AssemblyRef item in this)
				item.Load();
		}

		public void Validate()
		{
			foreach (AssemblyRef item in this)
				item.Validate();
		}
	}
}
