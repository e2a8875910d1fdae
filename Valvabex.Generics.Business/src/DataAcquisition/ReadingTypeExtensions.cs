/*
 * Attaches a data type, display name and unit to each ReadingType through extension methods backed
 * by a table built once in the static constructor.
 */
using System;
using System.Collections.Generic;

namespace Valvabex.Generics.Business.DataAcquisition
{
  public static class ReadingTypeExtensions
  {
    private class MetaData
    {
      public Type DataType { get; set; }
      public string Name { get; set; }
      public string Units { get; set; }
    }

    private static Dictionary<ReadingType, MetaData> m_types;
    static ReadingTypeExtensions()
    {
      m_types = new Dictionary<ReadingType, MetaData>();
      m_types.Add(ReadingType.LuminescenceInRLU, new MetaData() { DataType = typeof(Double), Name = "Luminescence", Units = "RLU" });
      m_types.Add(ReadingType.AbsorbanceInOD, new MetaData() { DataType = typeof(Double), Name = "Absorbance", Units = "OD" });
      m_types.Add(ReadingType.FluorescenceInRFU, new MetaData() { DataType = typeof(Double), Name = "Fluorescence", Units = "RFU" });
      m_types.Add(ReadingType.Unknown, new MetaData() { DataType = typeof(Object), Name = string.Empty, Units = string.Empty });
    }

    /// <summary>
    /// Only the four listed reading types have entries; any other value throws KeyNotFoundException
    /// in all three lookups. Unknown maps to object, with an empty name and empty units.
    /// </summary>
    public static Type GetDataType(this ReadingType self)
    {
      return m_types[self].DataType;
    }

    public static string GetUnits(this ReadingType self)
    {
      return m_types[self].Units;
    }

    public static string GetName(this ReadingType self)
    {
      return m_types[self].Name;
    }
  }
}
