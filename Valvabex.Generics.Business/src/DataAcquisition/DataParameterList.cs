/*
 * Provides a parameter list that can carry a sample device and a set of entities under fixed keys,
 * plus a static lookup from acquisition channel number to channel kind. The constructor adds only
 * the arguments that are non-null, and the two properties read the same keys back through
 * ParameterValueAsTypeOf.
 */
using System;
using Valvabex.Generics.Business.Peripherals;
using Valvabex.Generics.Business.Inventory;
using System.Runtime.Serialization;
using Valvabex.Generics.Attributes;

namespace Valvabex.Generics.Business.DataAcquisition
{
  /// <summary>
  /// Defines a Data Parameter List
  /// </summary>
  [KnownType(typeof(SampleDevice))]
  [KnownType(typeof(EntityList))]
  [KnownType(typeof(FilterSet))]
  [Contains(Key = "SampleDevice", Type = typeof(SampleDevice), Optional = true)]
  [Contains(Key = "Entities", Type = typeof(EntityList), Optional = true)]
  [CollectionDataContract(Namespace = "")]
  public class DataParameterList : ParameterList
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public DataParameterList()
      : base()
    { }


    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="sampleDevice">Sample device</param>
    /// <param name="entities">Data Reading Entities</param>
    public DataParameterList(SampleDevice sampleDevice = null, EntityList entities = null)
      : base()
    {
      // Null arguments are skipped, so the key is absent rather than mapped to null.
      if (sampleDevice != null)
      {
        this.AddAsParameter("SampleDevice", sampleDevice);
      }

      if (entities != null)
      {
        this.AddAsParameter("Entities", entities);
      }
    }

    /// <summary>
    /// Gets the sample device used
    /// </summary>
    public SampleDevice SampleDevice
    {
      get { return this.ParameterValueAsTypeOf<SampleDevice>("SampleDevice"); }
    }

    /// <summary>
    /// Gets the entities being read
    /// </summary>
    public EntityList Entities
    {
      get { return this.ParameterValueAsTypeOf<EntityList>("Entities"); }
    }
  }

  public static class DataChannelMapping
  {
    /// <summary>
    /// Filled once in the static constructor; channels 1 to 5 are its only keys.
    /// </summary>
    private static System.Collections.Generic.Dictionary<int, DataChannelType> dataAcquisitionChannel;

    static DataChannelMapping()
    {
      dataAcquisitionChannel = new System.Collections.Generic.Dictionary<int, DataChannelType>();
      dataAcquisitionChannel.Add(1, DataChannelType.DC);
      dataAcquisitionChannel.Add(2, DataChannelType.DC);
      dataAcquisitionChannel.Add(3, DataChannelType.ADC);
      dataAcquisitionChannel.Add(4, DataChannelType.ADCorCounter);
      dataAcquisitionChannel.Add(5, DataChannelType.ADCorCounter);
    }

    /// <summary>
    /// Any number outside 1 to 5, including zero and negatives, yields DataChannelType.Unknown
    /// instead of throwing; for example, 3 maps to ADC and 6 to Unknown.
    /// </summary>
    public static DataChannelType GetChannelType(int channelNo)
    {
      if (dataAcquisitionChannel.ContainsKey(channelNo))
      {
        return dataAcquisitionChannel[channelNo];
      }

      return DataChannelType.Unknown;
    }
  }
}
