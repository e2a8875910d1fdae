/*
 * Wraps text commands to the machine-vision unit: each method sends a fixed command string through
 * the public proxy's MachineVision.GetMachineVisionInfo with the same first argument 1 and returns
 * the reply's Data. The latest reply is kept in m_VisionInfo and overwritten by every command
 * method except Foils(int). Only Online and Offline check the reply, requiring exactly "OK"; the
 * other queries return whatever text comes back. MachineVisionOnOffCtrl instead toggles a control
 * bit in the shared Gpp12BitControl register image.
 */
namespace Valvabex.Instruments.Ares
{
    using System;
    using Valvabex.Generics;

    public class AresMachineVision : IMachineVisionCommand
    {
        private IAresInternal m_InternalProxy;
        private IAres m_PublicProxy;
        /// <summary>
        /// Holds the reply from the most recent command and is shared by all methods, so it only
        /// reflects whichever command ran last.
        /// </summary>
        private MachineVisionInfo m_VisionInfo;

        internal AresMachineVision(IAres PublicProxy, IAresInternal InternalProxy)
        {

            m_InternalProxy = ((Validations.NotNull(InternalProxy, "InternalProxy")));
            m_PublicProxy = ((Validations.NotNull(PublicProxy, "PublicProxy")));

        }

        #region IMachineVision Members

        /// <summary>
        /// true clears the vision control bit and false, the default, sets it; either way the whole
        /// register image, including bits set elsewhere, is written to the MV on/off port.
        /// </summary>
        public void MachineVisionOnOffCtrl(bool ctrl = false)
        {
            if (ctrl)
            {
                AresInstrumentProxyGlobal.Gpp12BitControl &= ~AresInstrumentProxyConstants.VisionDevCtrlBitMask;
            }
            else
            {
                AresInstrumentProxyGlobal.Gpp12BitControl |= AresInstrumentProxyConstants.VisionDevCtrlBitMask;
            }
            m_InternalProxy.IO.SetPortData(m_InternalProxy.Properties["PortNumberMVOnOff"].AsInt, AresInstrumentProxyGlobal.Gpp12BitControl);
        }


        public string Online()
        {
            // A reply other than exactly "OK", including a different case or extra whitespace, is
            // passed to the internal proxy's Throw.
            this.m_VisionInfo = m_PublicProxy.MachineVision.GetMachineVisionInfo(1,"ONLINE");
            if (this.m_VisionInfo.Data != "OK")
            {
                m_InternalProxy.Throw(new System.InvalidOperationException("MachineVision failed to take online successfully"));
            }
            return m_VisionInfo.Data;

        }

        public string Offline()
        {
            this.m_VisionInfo = m_PublicProxy.MachineVision.GetMachineVisionInfo(1, "OFFLINE");
            if (this.m_VisionInfo.Data != "OK")
            {
                m_InternalProxy.Throw(new System.InvalidOperationException("MachineVision failed to take offline successfully"));
            }
            return m_VisionInfo.Data;

        }
        

        /// <summary>
        /// Reboot and job boot return the reply without checking it.
        /// </summary>
        public string ReBooting()
        {
            this.m_VisionInfo = m_PublicProxy.MachineVision.GetMachineVisionInfo(1, "REBOOT");
            return m_VisionInfo.Data;
        }

        public string JobBooting()
        {
            this.m_VisionInfo = m_PublicProxy.MachineVision.GetMachineVisionInfo(1, "JOBBOOT");    
            return m_VisionInfo.Data;
        
        }

        //A command that return data
        //Bring in the data for all of deck tray 
        public string AllOfDeckTray()
        {
            this.m_VisionInfo = m_PublicProxy.MachineVision.GetMachineVisionInfo(1, "i");
            return m_VisionInfo.Data;

        }

        public string Plungers()
        {
            this.m_VisionInfo = m_PublicProxy.MachineVision.GetMachineVisionInfo(1, "p");
            return m_VisionInfo.Data;
        
        }

        public string Cartridges()
        {
            this.m_VisionInfo = m_PublicProxy.MachineVision.GetMachineVisionInfo(1, "c");
            return m_VisionInfo.Data;
        
        }

        public string Tubes()
        {
            this.m_VisionInfo = m_PublicProxy.MachineVision.GetMachineVisionInfo(1, "t");
            return m_VisionInfo.Data;
        
        }

        public string Foils()
        {
            this.m_VisionInfo = m_PublicProxy.MachineVision.GetMachineVisionInfo(1, "f");
            return m_VisionInfo.Data;
        
        }
        
        //Use this in the beginning of each run to figure out whether or not reference positions will be needed.
        public string OnlineStatus()
        {
            this.m_VisionInfo = m_PublicProxy.MachineVision.GetMachineVisionInfo(1, "ONLINE?");
            return m_VisionInfo.Data;
        
        }

        public string LightStatus()
        {
            this.m_VisionInfo = m_PublicProxy.MachineVision.GetMachineVisionInfo(1, "l");
            return m_VisionInfo.Data;
        
        }

        public string DeckTrayStatus()
        {
            this.m_VisionInfo = m_PublicProxy.MachineVision.GetMachineVisionInfo(1, "d");
            return m_VisionInfo.Data;
        
        }

        public string GetFWVersion()
        {
            this.m_VisionInfo = m_PublicProxy.MachineVision.GetMachineVisionInfo(1, "VERSION");
            return m_VisionInfo.Data;
        
        }

        public string GetReferencePositions()
        {
            this.m_VisionInfo = m_PublicProxy.MachineVision.GetMachineVisionInfo(1, "s");
            return m_VisionInfo.Data;
        
        }

        //A command that takes index as input
        public string Foils(int index)
        {
            string cmd = null;

            // Indexes outside 1 to 24 return null without sending anything.
            if (index <= 0 || index > 24)
            {
                return null;
            }

            // Single digits are zero-padded so the command is always three characters: 5 becomes
            // "f05", 12 becomes "f12".
            if (index < 10)
            {
                cmd = "f0"+ index.ToString(); 
            }
            else
            {
                cmd = "f" + index.ToString();
            }
            // This overload returns the reply directly and leaves m_VisionInfo holding the
            // previous command's reply.
            return m_PublicProxy.MachineVision.GetMachineVisionInfo(1, cmd).Data;
        
        }
        #endregion

    }
}
