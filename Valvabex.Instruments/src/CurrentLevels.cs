using System;
using System.Collections.Generic;
using Valvabex.Communication.Structures;
using Valvabex.Instruments.Parameters;

namespace Valvabex.Instruments
{
	/// <summary>
	/// This class defines a map of the current levels on speed range for each axis
	/// during shake and each motion operation.
	/// </summary>
	public class CurrentLevelPresetsAuto : CurrentLevelPresets
	{
		/// <summary>
		/// The associations between current levels and speed ranges
		/// </summary>
		Dictionary<SetCurrent.Level, MotionSpeedRange> m_AutoCurrentLevels = new Dictionary<SetCurrent.Level, MotionSpeedRange>();

		/// <summary>
		/// Clear all associations
		/// </summary>
		public void Clear()
		{
			m_AutoCurrentLevels.Clear();
		}

		/// <summary>
		/// Assign currents for default range
		/// </summary>
		/// <param name="CurrentLevel"></param>
		public void Assign(int CurrentLevel,int RangeStart = 0,int RangeEnd = 0)
		{
			Assign((SetCurrent.Level)CurrentLevel,new MotionSpeedRange { Start=RangeStart,End=RangeEnd });
		}

		/// <summary>
		/// Assign a current level to a speed range given by its bounds
		/// </summary>
		public void Assign(SetCurrent.Level CurrentLevel,int RangeStart = 0,int RangeEnd = 0)
		{
			Assign(CurrentLevel,new MotionSpeedRange { Start = RangeStart,End = RangeEnd });
		}

		/// <summary>
		/// Assign a current level to a speed range
		/// </summary>
		public void Assign(SetCurrent.Level CurrentLevel,MotionSpeedRange Range)
		{
			// A level maps to a single range; assigning it again replaces its earlier range.
			if (false == m_AutoCurrentLevels.ContainsKey(CurrentLevel))
			{
				m_AutoCurrentLevels.Add(CurrentLevel,Range);
			}
			else
			{
				m_AutoCurrentLevels[CurrentLevel] = Range;
			}
		}

		/// <summary>
		/// Resolve the current level matching a speed
		/// </summary>
		public SetCurrent.Level ResolveLevel(int Speed)
		{
			// The first range in dictionary order that contains the speed wins, so overlapping
			// ranges give no set priority.
			foreach (KeyValuePair<SetCurrent.Level,MotionSpeedRange> candidate in m_AutoCurrentLevels)
				if (candidate.Value.In(Speed))
					return candidate.Key;
			// Level zero is returned when no range matches, including when nothing has been
			// assigned.
			return (SetCurrent.Level)0; //no strong current on these parameters.
		}

		/// <summary>
		/// Access by preset level
		/// </summary>
		public new int this[int Speed]
		{
			get
			{
				// The base indexer is looked up by the resolved level, so speed picks the preset
				// indirectly.
				return base[ResolveLevel(Speed)];
			}
		}
	}

	/// <summary>
	/// Implements accesses by Axis Id, with defaults.
	/// </summary>
	public class CurrentLevels
	{
		/// <summary>
		/// Data
		/// </summary>
		Dictionary<int,CurrentLevelPresetsAuto> m_LevelsByAxis = new Dictionary<int,CurrentLevelPresetsAuto>();

		/// <summary>
		/// Presets of an axis, created on first access
		/// </summary>
		public CurrentLevelPresetsAuto this[int Id]
		{
			get
			{
				// Reading an axis creates empty presets for it, so lookups never return null.
				if (!m_LevelsByAxis.ContainsKey(Id))
				{
					m_LevelsByAxis.Add(Id, new CurrentLevelPresetsAuto());
				}
				return m_LevelsByAxis[Id];
			}
		}

		/// <summary>
		/// Clear the associations of axes 0 to 15
		/// </summary>
		public void Clear()
		{
			// Touching axes 0 to 15 creates them, so after Clear at least these sixteen axes
			// exist.
			for (int i = 0; i < 16; i++)
			{
				this[i].Clear(); //silly but no other API...
			}
		}
		/// <summary>
		/// Assign a current level to the whole speed range of every axis
		/// </summary>
		/// <param name="CurrentLevel"></param>
		public void Assign(int CurrentLevel)
		{
			Assign((SetCurrent.Level)CurrentLevel);
		}
		/// <summary>
		/// Assign a current level to the whole speed range of every axis
		/// </summary>
		/// <param name="CurrentLevel"></param>
		public void Assign(SetCurrent.Level CurrentLevel)
		{
			// Clear runs first so axes 0 to 15 exist and get the level too, along with any axis
			// already created.
			Clear();

			foreach (KeyValuePair<int,CurrentLevelPresetsAuto> level in m_LevelsByAxis)
			{
				// Range 0 to 0xFFFF covers every speed this map is expected to see.
				level.Value.Assign(CurrentLevel,0,0xFFFF);
			}
		}

		/// <summary>
		/// Resolve presets and current level for a shake
		/// </summary>
		/// <param name="Shake"></param>
		/// <param name="Presets"></param>
		/// <param name="Level"></param>
		public void ResolveShake(ShakeParameters Shake,out CurrentLevelPresetsAuto Presets,out SetCurrent.Level Level)
		{
			Level = (SetCurrent.Level)0;
			Presets = new CurrentLevelPresetsAuto();
			// Only the first shaken axis is used; with no axes the result is empty presets and
			// level zero.
			foreach (ShakedAxis ax in Shake["ShakedAxes"].AsTypeOf<List<ShakedAxis>>())
			{
				Presets = this[ax["ID"].AsInt];
				Shake parameters = Shake["Shake"].AsTypeOf<Shake>();
				// Without a speed the level stays zero.
				if (parameters.ContainsKey("Speed"))
				{
					Level = Presets.ResolveLevel(parameters["Speed"].AsInt);
				}
				break;
			}
		}

		/// <summary>
		/// Resolve presets and current level for a multi-axis motion
		/// </summary>
		/// <param name="MotionSegments"></param>
		/// <param name="Presets"></param>
		/// <param name="Level"></param>
		public void ResolveMulti(MotionSegmentParametersList MotionSegments,out CurrentLevelPresetsAuto Presets,out SetCurrent.Level Level)
		{
			Level = (SetCurrent.Level)0;
			Presets = null;
			List<SetCurrent.Level> levels = new List<SetCurrent.Level>();

			CurrentLevelPresetsAuto presets = null;
			foreach (MotionSegmentParameters segment in MotionSegments)
			{
				int	id = segment["ID"].AsInt;
				presets = this[id];
				if (segment.ContainsKey("Speed"))
				{
					int	speed = segment["Speed"].AsInt;
					SetCurrent.Level newlevel = this[id].ResolveLevel(speed);
					if (false == levels.Contains(newlevel))
					{
						levels.Add(newlevel);
						// Presets follow the segment whose level was added, the last new level
						// found.
						Presets = presets;
					}
				}
			}

			if (levels.Count > 1)
			{
				// All segments must resolve to the same current level, because one level is set
				// for the whole multi-axis motion.
				throw new InvalidOperationException("Conflicting motion: current levels");
			}

			if (levels.Count == 1)
			{
				Level = levels[0];
			}
			else
			{
				// With no speeds given, the last segment's presets are returned and the level
				// stays zero; with no segments, Presets is null.
				Presets = presets; //defaults will be assigned...
			}
		}
	}
}
