using Valvabex.Generics.Business.DataAcquisition;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Photon count or current channel: voltages of both modes, dead time, pulse pair resolution
    /// and the stitch between the modes.
    /// </summary>
    public class AcqPmtCountCurrentCommand : AcqBaseCommand
    {
        public int? AcquisitionTime { get { return DelayInMs; } set { DelayInMs = value; } }
        public int? CountModeVoltage { get { return Get('C'); } set { m_paramTable['C'] = value; } }
        public int? DeadTimeSamples { get { return Get('D'); } set { m_paramTable['D'] = value; } }
        public int? CurrentModeVoltage { get { return Get('E'); } set { m_paramTable['E'] = value; } }
        /// <summary>
        /// 0 dry run, otherwise the integration mode plus one.
        /// </summary>
        public int? PersistentFlags { get { return Get('F'); } set { m_paramTable['F'] = value; } }
        public int? PPR { get { return Get('G'); } set { m_paramTable['G'] = value; } }
        public int? StitchCoefficient { get { return Get('H'); } set { m_paramTable['H'] = value; } }
        public int? StitchThreshold { get { return Get('I'); } set { m_paramTable['I'] = value; } }

        public void UpdatePersistentFlag(bool DryRun, IntegrationMode Mode)
        {
            PersistentFlags = DryRun ? 0 : (int)Mode + 1;
        }

        public void UpdateVoltage(IntegrationMode Mode, int Voltage)
        {
            if (Mode == IntegrationMode.Count)
                CountModeVoltage = Voltage;
            else
                CurrentModeVoltage = Voltage;
        }
    }
}
