namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// ADC (single ended or differential) channel: number of samples and gain.
    /// </summary>
    public class AcqAdcDCIntegratorCommand : AcqBaseCommand
    {
        public int? Samples { get { return Get('C'); } set { m_paramTable['C'] = value; } }
        public int? Gain { get { return Get('D'); } set { m_paramTable['D'] = value; } }
    }
}
