using System;
using System.Collections.Generic;
using log4net;
using Valvabex.Communication;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Instruments.Parameters;

namespace Valvabex.Instruments
{
	/// <summary>
	/// Filter MC commands
	/// </summary>
	public class MotionControllerCache : ChannelCommandCache
	{

		#region Local data

		private ILog m_Logger = Log.Initialize();

		#endregion

		/// <summary>
		/// MotionControllerCache constructor
		/// </summary>
		/// <param name="Channel"></param>
		public MotionControllerCache(IChannel Channel)
			: base(Channel)
		{ //no code is needed here...
		}
		/// <summary>
		/// Flush
		/// </summary>
		/// <param name="AxisID"></param>
		public void Flush(int AxisID)
		{
			// A null second key part stands for every command cached for this axis.
			base.Flush(new ChannelCommandKey[] { new ChannelCommandKey(AxisID, null) });
		}

		/// <summary>
		/// Flush
		/// </summary>
		/// <param name="Segment"></param>
		public void Flush(MotionSegmentParameters Segment)
		{
			// The segment is validated before its "ID" is read, so a bad segment fails here rather
			// than during the flush.
			Validations.NotNull(Segment, "Segment").Validate();
			Flush(Segment["ID"].AsInt);
		}

		/// <summary>
		/// Flush given a motion segment parameters list
		/// </summary>
		/// <param name="Segments"></param>
		public void Flush(MotionSegmentParametersList Segments)
		{
			Validations.NotNull(Segments, "Segments").Validate();
			foreach (MotionSegmentParameters Motion in Segments)
			{
				int axisID = Motion["ID"].AsInt;
				Flush(axisID);
			}
		}

		/// <summary>
		/// SendandAndWaitForCompletion overload
		/// </summary>
		/// <param name="Segment"></param>
		/// <param name="ToWrite"></param>
		/// <returns></returns>
		public bool SendAndWaitForCompletion(MotionSegmentParameters Segment, ICommandStructure ToWrite)
		{
			return this.SendAndWaitForCompletion(Segment["ID"].AsInt, ToWrite);
		}

		/// <summary>
		/// SendAndWaitForCompletion overload
		/// </summary>
		/// <param name="Segments"></param>
		/// <param name="ToWrite"></param>
		/// <returns></returns>
		public bool SendAndWaitForCompletion(MotionSegmentParametersList Segments, ICommandStructure ToWrite)
		{
			//Key == null for found superset...
			List<ChannelCommandKey> keys = new List<ChannelCommandKey>();
			// Duplicate axis ids are dropped so each axis gets one key.
			List<int> AxisIDs = new List<int>();
			foreach (MotionSegmentParameters Motion in Segments)
			{
				int axisID = Motion["ID"].AsInt;
				if (!AxisIDs.Contains(axisID))
				{
					AxisIDs.Add(axisID);
					keys.Add(new ChannelCommandKey(axisID, null));
				}
			}

			// Sorting makes the key independent of segment order, so axes 9 and 1 give the same
			// key as 1 and 9.
			AxisIDs.Sort();
			System.Text.StringBuilder exclusionKey = new System.Text.StringBuilder();
			foreach (int exclude_me in AxisIDs)
			{
				exclusionKey.AppendFormat("{0}.", exclude_me); //"1.9."
			}

			ChannelCommandKey key = new ChannelCommandKey(exclusionKey.ToString(), keys);

			// Entries covering a superset of these axes are flushed first so a stale combined
			// command cannot be reused.
			base.Flush(GetSuperSetKeys(key));

			// The return value is passed on as is; a true result also flushes the per-axis keys
			// below.
			bool hit = base.SendAndWaitForCompletion(key, ToWrite);
			if (hit)
			{
				// Per-axis cached commands are dropped because a combined command was sent to
				// these axes.
				base.Flush(keys); //all combos
			}

			return hit;
		}

		/// <summary>
		/// SendAndWaitForCompletion, with cache
		/// </summary>
		/// <param name="AxisID"></param>
		/// <param name="ToWrite"></param>
		/// <returns></returns>
		public bool SendAndWaitForCompletion(int AxisID, ICommandStructure ToWrite)
		{
			ChannelCommandKey Key = new ChannelCommandKey(AxisID, null);
			// Multi-axis entries that include this axis are dropped first so they cannot outlive a
			// single-axis command.
			Flush(GetSuperSetKeys(Key));
			// Whether the command was sent is told by comparing the miss count before and after
			// the cache assignment.
			int WasMisses = Misses;
			this[Key] = new ChannelCommandCached(ToWrite);
			bool wasHit = (Misses == WasMisses);
			LogHit(wasHit, ToWrite);
			// True when the assignment added a miss, meaning the command went out; false when the
			// cache already held it.
			return (false == wasHit);
		}
	}
}
