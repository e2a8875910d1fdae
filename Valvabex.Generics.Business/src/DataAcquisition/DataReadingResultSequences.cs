/*
 * Splits reading results into per-owner sequences and hands them out one at a time. The
 * constructor makes a queue for each owner, then enqueues each distinct sequence ID in first-seen
 * order. NextSequence dequeues an owner's next ID and filters the stored results to that ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvabex.Generics.Business.DataAcquisition
{
  public class DataReadingResultSequences
  {
    private readonly IEnumerable<DataReadingResult> m_readResults;
    private Dictionary<Guid, Queue<int>> m_sequenceIDTable;

    public DataReadingResultSequences(IEnumerable<DataReadingResult> readResults)
    {
      m_readResults = readResults;
      this.SetupTable();

      foreach (DataReadingResult result in readResults)
      {
        // The lookup finds a queue because SetupTable already added one for every owner in the
        // same results.
        Queue<int> sequences = m_sequenceIDTable[result.OwnerID];

        if (!sequences.Contains(result.SequenceID))
        {
          sequences.Enqueue(result.SequenceID);
        }
      }
    }

    private void SetupTable()
    {
      m_sequenceIDTable = new Dictionary<Guid, Queue<int>>();

      foreach (DataReadingResult result in m_readResults)
      {
        if (!m_sequenceIDTable.ContainsKey(result.OwnerID))
        {
          m_sequenceIDTable.Add(result.OwnerID, new Queue<int>());
        }
      }
    }

    /// <summary>
    /// An owner not in the results throws KeyNotFoundException, and an exhausted queue yields an
    /// empty list. The filter is lazy, so it runs over the stored results only when enumerated.
    /// </summary>
    public IEnumerable<DataReadingResult> NextSequence(Guid id)
    {
      Validations.NotEmptyGuid(id, "Empty Guid not allowed");

      Queue<int> sequences = m_sequenceIDTable[id];

      if (sequences.Count == 0)
      {
        return new List<DataReadingResult>();
      }

      int sequenceID = sequences.Dequeue();
      return m_readResults.Where(r => r.OwnerID == id && r.SequenceID == sequenceID);
    }
  }
}
