using Valvabex.Generics.Extensions;
using System;
using System.Runtime.Serialization;

using Utils = Valvabex.Generics.Utilities;
using Ext = Valvabex.Generics.Extensions;
using Valvabex.Generics.Attributes;

namespace Valvabex.Generics
{
    /// <summary>
    /// Allows parameters to be serialized. Specializations have to define the parameter list container
    /// </summary>
    /// <typeparam name="TParameters">The parameter list container type</typeparam>
    [DataContract(Namespace = "")]
    [KnownType(typeof(string[]))]
    public abstract class TimeStampedParameters<TParameters> : TimeStamped, ICloneable
        where TParameters : IParameters, new()
    {
        /// <summary>
        /// Each instance starts with its own empty container of the specialized type.
        /// </summary>
        IParameters m_ParameterList = new TParameters();

        protected TimeStampedParameters()
        {
        }

        [DataMember]
        public virtual IParameters Parameters
        {
            get { return m_ParameterList; }
            set { m_ParameterList = value; }
        }

        #region OVERRIDES

        public override string ToString()
        {
            // With no parameters the text falls back to the time stamp.
            if (m_ParameterList.Count > 0)
                return m_ParameterList.ToString();

            return base.ToString();
        }

        #endregion
    }

    [DataContract(Namespace = "")]
    [KnownType(typeof(ParameterList))]
    public class TimeStampedParameters : TimeStampedParameters<ParameterList>
    {
        public TimeStampedParameters(ParameterList Params)
        {
            // Parameters whose value type carries an ExportedContainer attribute marked
            // InternalOnly are left out so they are not sent over the transport.
            foreach (var param in Params.Values)
            {
                var exported = true;
                // Reads the type of param.Value; a parameter whose value is null has no attributes.
                var attributes = param.Value == null ? null : AttributeFactory.GetForType<ExportedContainer>(param.Value.GetType());

                if (attributes != null)
                    foreach (var attribute in attributes)
                        if (attribute.InternalOnly)
                        {
                            exported = false;
                            break;
                        }
                if (exported == false)
                    continue;

                this.Parameters.Add(param);
            }
        }

		public TimeStampedParameters(String ParamName, object ParamValue) 
		{
			this.Parameters.Add(new Parameter { Name = ParamName, Value = ParamValue });
		}

		public TimeStampedParameters(int IntValue)
			: this("Value", IntValue)
		{ }

		public TimeStampedParameters(double DoubleValue)
			: this("Value", DoubleValue) { }

		public TimeStampedParameters(String Message)
			: this("Message", Message)
		{ }

		public TimeStampedParameters(String[] StringValues)
			: this("Value", StringValues)
		{ }

		/// <summary>
		/// The type is stored as its short name, as TimeStampedException does, so the parameters
		/// stay serializable over the transport.
		/// </summary>
		public TimeStampedParameters(Exception Err)
		{
			this.Parameters.Add(new Parameter() { Name = "Message", Value = Err.Message });
			this.Parameters.Add(new Parameter() { Name = "Type", Value = Err.GetType().Name });
		}

		#region OVERRIDES
		public override object Clone()
		{
			// MemberwiseClone shares the parameter container, so the clone gets its own list
			// before Copy runs.
			var cloned = (TimeStampedParameters)this.MemberwiseClone();
			cloned.Parameters = new ParameterList();
			cloned.Parameters.Copy(this.Parameters);
			return cloned;
		}
		#endregion	
	}
}
