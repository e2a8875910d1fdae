/*
 * Mutable pair of machine vision reply text and its status. The parameterless constructor leaves
 * Data null and Status at the enum's default value. MachineVisionControllerProfiled returns an
 * instance built that way when the profiler is exclusive, so callers can receive it without any
 * reply being requested.
 */
namespace Valvabex.Instruments
{
    /// <summary>
    /// Class: MachineVisionInfo.
    /// Holds the data and status of a machine vision response.
    /// </summary>
    public class MachineVisionInfo
    {
        string m_MachineVisionData;
        MachineVisionStatus m_MachineVisionStatus;

        public MachineVisionInfo(string data, MachineVisionStatus status)
        {
            this.m_MachineVisionData = data;
            this.m_MachineVisionStatus = status;
        }

        public MachineVisionInfo()
        {
        }

        public string Data
        {
            get
            {
                return m_MachineVisionData;
            }
            set
            {
                this.m_MachineVisionData = value;
            }
        }

        public MachineVisionStatus Status
        {
            get
            {
                return m_MachineVisionStatus;
            }
            set
            {
                this.m_MachineVisionStatus = value;
            }
        }
    }
}
