using Valvabex.Generics.Collections;
using System.Runtime.Serialization;

namespace Valvabex.Generics.Business.DataAcquisition
{
  /// <summary>
  /// Defines a Data Reading entity
  /// </summary>
  [DataContract(Namespace = "")]
  public class Entity
  {
    /// <summary>
    /// Gets or sets the Location of the entity, it is typically the position in a Plate.
    /// </summary>
    [DataMember]
    public string PositionID
    {
      get { return m_positionID; }
      set { m_positionID = value; }
    }
    private string m_positionID;

    /// <summary>
    /// Clones the entity
    /// </summary>
    public Entity Clone()
    {
      // This is a shallow copy; it shares PositionID, which is immutable as a string.
      return this.MemberwiseClone() as Entity;
    }
  }
}
