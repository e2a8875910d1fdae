/*
 * Opens and closes the instrument door by moving the tray and toggling the interlock, whose state
 * lives in the diagnostics component reached through the public proxy, so both classes share one
 * interlock flag.
 */
namespace Valvabex.Instruments.Ares
{
    using System;
    using Valvabex.Generics;
    using Valvabex.Instruments.Parameters;
    using Valvabex.Scripting;

    public class AresDoor : IDoor
    {
        private IAresInternal m_InternalProxy;
        private IAres m_PublicProxy;

        internal AresDoor(IAres PublicProxy, IAresInternal InternalProxy)
        {
            m_PublicProxy = ((Validations.NotNull(PublicProxy, "PublicProxy")));
            m_InternalProxy = ((Validations.NotNull(InternalProxy, "InternalProxy")));

        }

        #region IDoor Members

        public bool Interlock
        {
            get
            {
                return m_PublicProxy.Diagnostics.Interlock;
            }
            set
            {
                m_PublicProxy.Diagnostics.Interlock = value;
            }
        }

        public bool IsOpen
        {
            get
            {
                return m_InternalProxy.IO.GetPortData(m_InternalProxy.Properties["PortNumberDoorOptoInterrupter"].AsInt) != 0;
            }
        }

        public void Close()
        {
            // Close only re-initializes and enables the interlock; the interlock setter is what
            // checks that the door and touch sensor are clear.
            m_InternalProxy.Initialize();
            this.Interlock = true;
        

        }

        public void Open()
        {
            m_InternalProxy.Initialize();

            // disable door interlock
            this.Interlock = false;

            var speed = m_InternalProxy.Properties["TraySpeedDuringDoorOperation"].AsInt;
            // The open position in mm is converted to motor steps using the tray's step size, and
            // the configured speed is divided by the horizontal speed gain before being truncated
            // to int.
            var steps = MotionUtils.ConvertToSteps(m_InternalProxy.Properties["TrayDoorOpenLocationMm"].AsDouble, m_PublicProxy.Tray.StepSizeInMm);
            var mp = new MotionSegmentParameters(m_PublicProxy.Tray.AxisID, steps);
            mp.AddAsParameter("Speed", (int) (speed / m_InternalProxy.Properties["HorizontalMotionSpeedGain"].AsDouble));
            mp.AddAsParameter( "Control", (int) 
                                          ( MotionSegmentControlFlags.CalibrateHome | 
                                            MotionSegmentControlFlags.EnableOptoInterrupt ));
            // Boosing current for Tray to ensure it work.
            m_InternalProxy.Motion.CustomCurrent = 613;
            // The tray moves with a custom current set just for this move, and CustomCurrent is
            // set back to -1 right after it.
            m_InternalProxy.Motion.MoveTo(mp);
            m_InternalProxy.Motion.CustomCurrent = -1;
            // After the move the door port must read open; with the door interlock disabled in
            // Config this check is skipped.
            if (!this.IsOpen && !m_InternalProxy.Config.IsDoorInterlockDisabled)
            {
                m_InternalProxy.Throw(new System.InvalidOperationException("Door failed to open successfully"));
            }

         
        }
    
        #endregion
    }
}
