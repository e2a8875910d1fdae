/*
 * Describes a position as parallel arrays of rank IDs and coordinate values, with a list type for
 * collections of positions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Valvabex.Generics.Business.DataAcquisition
{
  [DataContract(Namespace="")]
  public class PositionData
  {
    [DataMember]
    public string[] RankIds { get; private set; }

    [DataMember]
    public Double[] Position { get; private set; }

    /// <summary>
    /// Wraps the single pair as one-element arrays.
    /// </summary>
    public PositionData(string rankId, double position)
    {
      Validations.NotNullNorEmpty(rankId, "rankId");

      RankIds = new[] { rankId };
      Position = new[] { position };
    }

    /// <summary>
    /// Only null is rejected; the two arrays are stored as given, and their lengths are not
    /// compared.
    /// </summary>
    public PositionData(string[] rankIds, double[] position)
    {
      Validations.NotNull(rankIds, "rankIds");
      Validations.NotNull(position, "position");

      RankIds = rankIds;
      Position = position;
    }

    [DataMember]
    internal string PositionID { get; set; }
  }

  [CollectionDataContract(Namespace = "")]
  public class PositionDataList : List<PositionData>
  { }
}
