/*
 * Maps named positions to coordinate arrays, where each position's ID is its rank IDs joined by
 * the delimiter. The constructor writes those IDs into each PositionData of the list it is given,
 * checks through Validations that no ID repeats, and builds a per-rank list of distinct rank IDs
 * in first-seen order. Lookups then run either by ID, as an exact string match, or by coordinates,
 * with each component compared through a 1e-6 tolerance comparer. EnumeratePositions instead
 * matches positions whose rank IDs contain every part of a split ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Valvabex.Generics.Math;
using System.Text.RegularExpressions;

namespace Valvabex.Generics.Business.DataAcquisition
{
	[DataContract(Namespace="")]
	public class PositionMap
	{
		[DataMember]
		private PositionDataList PositionDataList { get; set; }
		[DataMember]
		private Dictionary<int, List<string>> RankIDMap { get; set; }
		[DataMember]
		public string RankDelimiter { get; private set; }

		public int Ranks
		{
			get
			{
				// Keys run from 0 up to the longest RankIds length minus one, so this equals the
				// length of the longest RankIds array.
				return RankIDMap.Keys.Count;
			}
		}

		public PositionMap(PositionDataList positionDataList, string rankDelimiter)
		{
			Validations.NotNull(positionDataList, "positionDataList");
			Validations.NotNullNorEmpty(rankDelimiter, "rankDelimiter");

			RankDelimiter = rankDelimiter;
			RankIDMap = new Dictionary<int, List<string>>();

			this.PositionDataList = positionDataList;
			Dictionary<string,object> positionIDs = new Dictionary<string, object>();

			foreach(PositionData data in positionDataList)
			{
				// Example: rank IDs {"B","3"} with delimiter ":" give the ID "B:3".
				string positionID = string.Join( rankDelimiter, data.RankIds );

				Validations.IsTrue(!positionIDs.ContainsKey(positionID), "Positions IDs must be unique");
				data.PositionID = positionID;
				positionIDs.Add(positionID, String.Empty);
			}
			// Second pass: for each rank index i, it collects the distinct IDs found at that index
			// across all positions, in first-seen order; a lettered grid gives rank 0 = A,B,...
			// and rank 1 = 1,2,...
			foreach(PositionData data in positionDataList)
			{
				string[] rankIDs = data.RankIds;
				for(int i=0;i<rankIDs.Length;i++)
				{
					if(!RankIDMap.ContainsKey(i))
						RankIDMap.Add(i, new List<string>());
					string rankID = rankIDs[i];
					if(!RankIDMap[i].Contains(rankID))
						RankIDMap[i].Add(rankID);
				}
			}
		}

		public IEnumerable<string> EnumerateRankIDs(int rank)
		{
			// Throws KeyNotFoundException for a rank that no position has, and hands back the
			// stored list itself.
			return RankIDMap[rank];
		}
		
		public IEnumerable<double[]> EnumerateAllPositions()
		{
			foreach(PositionData data in this.PositionDataList)
				yield return data.Position;
		}

		public IEnumerable<double[]> EnumeratePositions(string positionID)
		{
			// A position matches when its RankIds contain every part at any index, so "B:3" also
			// matches rank IDs {"3","B"}.
			string[] rankIDs = Regex.Split(positionID, this.RankDelimiter);
			
			foreach(PositionData data in this.PositionDataList)
			{
				bool isMatch = true;
				foreach(string positionRankID in rankIDs)
					if(!data.RankIds.Contains(positionRankID))
					{
						isMatch = false;
						break;
					}
				if(!isMatch)
					continue;			
				yield return data.Position;
			}
		}

		public IEnumerable<string> EnumeratePositionIDs()
		{
			// Yields the IDs the constructor assigned, in list order.
			return from data in this.PositionDataList select data.PositionID;
		}

        public double[] GetPosition(string positionID)
        {
            // The first exact match wins; when nothing matches, position stays null and the check
            // below fails.
            double[] position = (from d in this.PositionDataList where d.PositionID == positionID select d.Position).FirstOrDefault();
            Validations.IsTrue(position != null, string.Format("No position defined for position id: {0}", positionID));

            return position;
        }
		
		
		/// <summary>
		/// Per-component tolerance shared by every coordinate lookup.
		/// </summary>
		static DoubleComparer PositionComparer = new DoubleComparer(1e-6);

		public string GetPositionID(double[] position)
		{
			// SequenceEqual also requires equal lengths, so a one-element position never matches a
			// two-element query.
			string positionID = (from d in this.PositionDataList
				where d.Position.SequenceEqual(position, PositionComparer)
				select d.PositionID).FirstOrDefault();
			Validations.IsTrue(positionID != null, "No position id defined for position");
			
			return positionID;
		}
	}
}
