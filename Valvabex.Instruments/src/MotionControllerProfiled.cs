using System;
using System.Collections.Generic;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Instruments.Parameters;
using Valvabex.Instruments;

namespace Valvabex.Instruments
{
	/// <summary>
	/// Profiled instrument motion commands contoller by component class
	/// </summary>
	class MotionControllerProfiled : MotionController
	{
		///<summary>
		///Profiled constructor
		///</summary>
		public MotionControllerProfiled(InstrumentProxy HostProxy)
			:base(HostProxy)
		{
		}

		/// <summary>
		/// Abort implementation
		/// </summary>
		public override void Abort()
		{
			// The call is counted before the exclusive check, so it is counted whether or not the
			// hardware is driven.
			Proxy.Profiler.Increment(ProfilerOperationType.Motion,1);
			if (Proxy.Profiler.IsExclusive)
				return;
			base.Abort();
		}

		/// <summary>
		/// GetAxisInfo implementation
		/// </summary>
		/// <param name="Id"></param>
		/// <returns></returns>
		public override AxisParameters GetAxisInfo(int Id)
		{
			Proxy.Profiler.Increment(ProfilerOperationType.Query,1);
			// In exclusive mode no query is sent; callers get default axis parameters for the id.
			if (Proxy.Profiler.IsExclusive)
				return AxisParameters.Default(Id);
			return base.GetAxisInfo(Id);
		}

		/// <summary>
		/// MoveBy implementation
		/// </summary>
		/// <param name="Id"></param>
		/// <param name="Steps"></param>
		/// <param name="Speed"></param>
		public override void MoveBy(int Id,int Steps,int Speed)
		{
			Proxy.Profiler.Increment(ProfilerOperationType.Motion,1);
			if (Proxy.Profiler.IsExclusive)
				return;
			base.MoveBy(Id,Steps,Speed);
		}

		/// <summary>
		/// MoveHome implementation
		/// </summary>
		/// <param name="Id"></param>
		/// <param name="Speed"></param>
		public override void MoveHome(int Id,int Speed)
		{
			Proxy.Profiler.Increment(ProfilerOperationType.Motion,1);
			if (Proxy.Profiler.IsExclusive)
				return;
			base.MoveHome(Id,Speed);
		}

		/// <summary>
		/// MoveMulti implementation
		/// </summary>
		/// <param name="MotionSegments"></param>
		public override void MoveMulti(MotionSegmentParametersList MotionSegments)
		{
			Proxy.Profiler.Increment(ProfilerOperationType.Motion,1);
			if (Proxy.Profiler.IsExclusive)
				return;
			base.MoveMulti(MotionSegments);
		}

		/// <summary>
		/// MoveTo implementation
		/// </summary>
		/// <param name="Motion"></param>
		public override void MoveTo(MotionSegmentParameters Motion)
		{
			Proxy.Profiler.Increment(ProfilerOperationType.Motion,1);
			if (Proxy.Profiler.IsExclusive)
				return;
			base.MoveTo(Motion);
		}

		/// <summary>
		/// MoveTo implementation
		/// </summary>
		/// <param name="Id"></param>
		/// <param name="Steps"></param>
		/// <param name="Speed"></param>
		public override void MoveTo(int Id,int Steps,int Speed)
		{
			Proxy.Profiler.Increment(ProfilerOperationType.Motion,1);
			if (Proxy.Profiler.IsExclusive)
				return;
			base.MoveTo(Id,Steps,Speed);
		}

		/// <summary>
		/// SetAcceleration implementation
		/// </summary>
		/// <param name="Id"></param>
		/// <param name="AccelerationValue"></param>
		public override void SetAcceleration(int Id,int AccelerationValue)
		{
			Proxy.Profiler.Increment(ProfilerOperationType.Motion,1);
			if (Proxy.Profiler.IsExclusive)
				return;
			base.SetAcceleration(Id,AccelerationValue);
		}

		/// <summary>
		/// SetReferencePoint implementation
		/// </summary>
		/// <param name="Id"></param>
		/// <param name="ReferencePointValue"></param>
		public override void SetReferencePoint(int Id,int ReferencePointValue)
		{
			Proxy.Profiler.Increment(ProfilerOperationType.Motion,1);
			if (Proxy.Profiler.IsExclusive)
				return;
			base.SetReferencePoint(Id,ReferencePointValue);
		}

		/// <summary>
		/// Shake implementation
		/// </summary>
		/// <param name="Shake"></param>
		public override void Shake(ShakeParameters Shake)
		{
			Proxy.Profiler.Increment(ProfilerOperationType.Motion,1);
			if (Proxy.Profiler.IsExclusive)
			{
				// In exclusive mode a shake is not run; only its estimated duration is added to
				// the profiler.
				Shake ShakeParameters = Shake["Shake"].AsTypeOf<Shake>();
				switch (ShakeParameters.Type)
				{
					case Valvabex.Instruments.Parameters.Shake.ShakeType.ByCyclesAndSpeed:
						int Speed = ShakeParameters["Speed"].AsInt;
						int Cycles = ShakeParameters["Cycles"].AsInt;
						int Estimate = 0;
						// The axis estimates are summed, so three axes of 200 ms each add 600 ms.
						foreach (ShakedAxis Axis in Shake["ShakedAxes"].AsTypeOf<List<ShakedAxis>>())
							Estimate += Axis.EstimateTime(Cycles,Speed);
						// A count of zero adds time only, since the call was already counted
						// above.
						Proxy.Profiler.Increment(ProfilerOperationType.Motion,0,TimeSpan.FromMilliseconds(Estimate));
						break;
					// With frequency and time the given time is recorded directly; any other shake
					// type adds no time.
					case Valvabex.Instruments.Parameters.Shake.ShakeType.ByFrequencyAndTime:
						Proxy.Profiler.Increment(ProfilerOperationType.Motion,0,ShakeParameters["Time"].AsValueTypeOf<TimeSpan>());
						break;
				}
				return;
			}
			base.Shake(Shake);
		}
	}
}
