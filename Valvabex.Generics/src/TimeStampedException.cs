/*
 * Captures an exception as a serializable message that keeps its type name, type GUID and Data
 * entries as metadata. ToException can later rebuild a local exception from this snapshot. A time
 * stamp found in the metadata replaces the creation time.
 */
using Valvabex.Generics.Extensions;
using Valvabex.Generics.Exceptions;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Utils = Valvabex.Generics.Utilities;
using Ext = Valvabex.Generics.Extensions;

namespace Valvabex.Generics
{
	[DataContract(Namespace = "")]
	public class TimeStampedException : TimeStampedMessage, ICloneable
	{
		/// <summary>
		/// NotNull is applied to Exc before the base constructor reads Message, so a null argument
		/// fails there first.
		/// </summary>
		public TimeStampedException(Exception Exc)
			: base(Exc.NotNull("Exc").Message)
		{
			this.TypeName = Exc.GetType().Name;
			this.TypeID = Exc.GetType().GUID;
			this.MetaData = new Exceptions.ExceptionMetaData();
			this.MetaData.ImportDictionary<ExceptionMetaDataType>(Exc.Data);
			this.MetaData.FullTypeName = Exc.GetType().FullName;
			if (this.MetaData.TimeStamp != default(DateTime))
				this.TimeStamp = this.MetaData.TimeStamp;
		}

		[DataMember]
		public string TypeName { get; set; }

		[DataMember]
		public Guid TypeID { get; set; }

		[DataMember]
		public ExceptionMetaData MetaData { get; set; }


		/// <summary>
		/// Both properties read through MetaData and have no null check of their own, unlike
		/// ToStringVerbose.
		/// </summary>
		public string FullTypeName { get { return this.MetaData.FullTypeName; } }

		public string FullMessage { get { return this.MetaData.FullStackTrace; } }

		public override object Clone()
		{
			return MemberwiseClone();
		}

		#region STRING OVERRIDES
		public override string ToString()
		{
			return String.Format("{0} ({1})", Message, TimeStamp);
		}

		public virtual string ToStringVerbose(Boolean IncludeStackTrace = false)
		{
			var sb = new StringBuilder();
			// With true the first line is "Message (TimeStamp)", built by ToString; otherwise it
			// is the bare message.
			sb.AppendLine(IncludeStackTrace ? ToString() : Message);
			if (MetaData != null)
			{
				sb.AppendLine();
				sb.AppendLine(MetaData.ToString());
			}
			return sb.ToString(); 
		}
		#endregion

		#region CONVERTERS

		/// <summary>
		/// Converts the RPC Exception to a local exception using reflection
		/// </summary>
		/// <param name="Verbose"></param>
		/// <returns></returns>
		public Exception ToException(Boolean Verbose = false)
		{
			// The non-verbose path returns a plain Exception whose text is ToString, without the
			// metadata.
			if (Verbose == false)
				return new Exception(ToString());

			var ExceptionType = typeof(Exception);

			// Only types in the assembly that defines Exception are searched, and matching is by
			// short name. The first match wins, and Exception itself is the fallback.
			foreach (var type in typeof(Exception).Assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(Exception))))
				if (type.Name == this.TypeName)
				{
					ExceptionType = type;
					break;
				}

			// The chosen type must have a public constructor that takes a single string.
			var NewException = (Exception)Activator.CreateInstance(ExceptionType, this.Message);

			NewException.AttachTimeStamp(TimeStamp);

			this.MetaData.ExportIntoDictionary(NewException.Data);
			return NewException;
		}

		#endregion
	}
}
