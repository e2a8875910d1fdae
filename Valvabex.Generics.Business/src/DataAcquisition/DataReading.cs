/*
 * Defines a single serializable measurement: a double value, a firmware-supplied millisecond
 * timestamp and a qualifier, plus a list type for collections of readings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Valvabex.Generics.Business.DataAcquisition
{
  [DataContract(Namespace = "")]
  public class DataReading : ICloneable
  {
    private Double m_value;
    private UInt32 m_firmwareTimestampMs;
    private ResultQualifier m_qualifier;

    [DataMember]
    public Double ResultValue
    {
      get { return m_value; }
      set { m_value = value; }
    }

    [DataMember]
    public UInt32 FirmwareTimestampMs
    {
      get { return m_firmwareTimestampMs; }
      set { m_firmwareTimestampMs = value; }
    }

    [DataMember]
    public ResultQualifier ResultQualifier
    {
      get { return m_qualifier; }
      set { m_qualifier = value; }
    }

    /// <summary>
    /// Returns a shallow copy typed as object, so callers must cast it back to DataReading.
    /// </summary>
    public object Clone()
    {
      return this.MemberwiseClone();
    }

    /// <summary>
    /// FirmwareTimestampMs is left out of the text.
    /// </summary>
    public override string ToString()
    {
      return String.Format("ResultValue={0} Qualifier={1}", ResultValue, this.ResultQualifier);
    }
  }

  [CollectionDataContract(Namespace="")]
  public class ReadingList : List<DataReading>
  { }
}
