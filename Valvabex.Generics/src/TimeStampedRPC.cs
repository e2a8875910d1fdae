/*
 * Describes a remote method call as an assembly, class and method name with arguments, identified
 * by a Guid ID so that a reply can be matched to it.
 */
using System;
using System.Runtime.Serialization;
using Utils = Valvabex.Generics.Utilities;
using Ext = Valvabex.Generics.Extensions;

namespace Valvabex.Generics
{
	[DataContract(Namespace = "")]
	public class TimeStampedRPC : TimeStamped, ICloneable
	{
		/// <summary>
		/// Guid.Empty is assigned explicitly to mark a call with no identity.
		/// </summary>
		public TimeStampedRPC()
		{
			ID = Guid.Empty;
		}

		public TimeStampedRPC(Guid ID)
		{
			this.ID = ID;
		}

		/// <summary>
		/// The chained constructor assigns ID first, then the three names are checked with NotNull.
		/// MethodArgs is set by no constructor and stays null until assigned.
		/// </summary>
		public TimeStampedRPC(string AssemblyName, string ClassName, string MethodName, Guid ID)
			: this(ID)
		{
			AssemblyName.NotNull("AssemblyName");
			ClassName.NotNull("ClassName");
			MethodName.NotNull("MethodName");

			this.AssemblyName = AssemblyName;
			this.ClassName = ClassName;
			this.MethodName = MethodName;
		}

		#region PROPERTIES

		[DataMember]
		public String AssemblyName { get; set; }

		[DataMember]
		public String ClassName { get; set; }

		[DataMember]
		public String MethodName { get; set; }

		[DataMember]
		public Object[] MethodArgs { get; set; }

		[DataMember]
		public Guid ID { get; set; }

		#region ICloneable Members

		public override object Clone()
		{
			// The copy is shallow, so the clone shares the same MethodArgs array.
			return this.MemberwiseClone();
		}
		#endregion

		public override string ToString()
		{
			// When MethodArgs is null the parentheses stay empty; with two arguments the text
			// reads "Asm.Cls.Run(2 args)".
			return String.Format("{0}.{1}.{2}({3}) as RPC '{4}'", AssemblyName, ClassName, MethodName, MethodArgs == null ? "" : String.Format("{0} args", MethodArgs.Length), ID);
		}

		#endregion
	}
}
