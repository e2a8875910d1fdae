/*
 * Holds a named analysis outcome whose value is typed as object, and a serializable list of such
 * outcomes; both contracts use an empty namespace.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Valvabex.Generics.Business.DataAcquisition
{
  [DataContract(Namespace="")]
  public class AnalysisResult
  {
    private string m_name;
    [DataMember]
    public string Name
    {
      get { return m_name; }
      set { m_name = value; }
    }

    private object m_value;
    [DataMember]
    public object ResultValue
    {
      get { return m_value; }
      set { m_value = value; }
    }
  }

  [CollectionDataContract(Namespace="")]
  public class AnalysisResultList : List<AnalysisResult>
  { }
}
