/*
 * Wraps one data event as a parameter list that carries a type tag plus either a reading result or
 * a single parameter, stamped with its creation time. Each non-default constructor validates its
 * argument, then stores the tag under "DataEventType" and the payload under its matching key. The
 * read-only properties read those same keys back, so the key strings must stay in step between the
 * constructors and the getters.
 */
using System;
using Valvabex.Generics.Attributes;
using System.Runtime.Serialization;
using Valvabex.Generics.Business.Inventory;

namespace Valvabex.Generics.Business.DataAcquisition
{
  [CollectionDataContract(Namespace = "")]
  [Contains(Key = "DataEventType", Type = typeof(DataEventType))]
  [Contains(Key = "DataReadingResult", Type = typeof(DataReadingResult), Optional = true)]
  [Contains(Key = "DataParameter", Type = typeof(Parameter), Optional = true)]
  [KnownType(typeof(DataEventType))]
  [KnownType(typeof(DataReadingResult))]
  [KnownType(typeof(Parameter))]
  [ExportedContainer(InternalOnly = true)]
  public sealed class DataEventArgs : ParameterList, ITimeStamped
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public DataEventArgs()
      : base()
    { }

    public DataEventArgs(DataReadingResult dataReadingResult)
      : base()
    {
      Validations.NotNull(dataReadingResult, "dataReadingResult");

      this.AddAsParameter("DataEventType", DataEventType.DataReadingResult);
      this.AddAsParameter("DataReadingResult", dataReadingResult);
    }

    public DataEventArgs(Parameter dataParameter)
      : base()
    {
      Validations.NotNull(dataParameter, "dataParameter");

      this.AddAsParameter("DataEventType", DataEventType.DataParameter);
      this.AddAsParameter("DataParameter", dataParameter);
    }

    /// <summary>
    /// Set to the local clock time at construction; the TimeStamp setter lets it be replaced.
    /// </summary>
    private DateTime m_timeStamp = DateTime.Now;

    [DataMember]
    public DateTime TimeStamp
    {
      get { return m_timeStamp; }
      set { m_timeStamp = value; }
    }

    /// <summary>
    /// Gets the DataEventType for this data event
    /// </summary>
    public DataEventType DataEventType
    {
      // Returns the enum's default value when no tag was stored, as happens after the
      // parameterless constructor.
      get { return ContainsKey("DataEventType") ? this["DataEventType"].AsValueTypeOf<DataEventType>() : default(DataEventType); }
    }

    /// <summary>
    /// Gets the DataEvent Content
    /// </summary>
    public DataReadingResult DataReadingResult
    {
      // The key must match the one written by the reading-result constructor.
      get { return this.ParameterValueAsTypeOf<DataReadingResult>("DataReadingResult"); }
    }

    /// <summary>
    /// Gets the DataEvent Content
    /// </summary>
    public Parameter DataParameter
    {
      get { return this.ParameterValueAsTypeOf<Parameter>("DataParameter"); }
    }
  }
}
