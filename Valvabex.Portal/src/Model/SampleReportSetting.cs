/*
 * Pairs a run type with a variant variable type as a read-only key. Equality is decided through
 * the hash built from the two enum values.
 */
namespace Valvabex.Portal.Model
{
    public class SampleReportSetting
    {
        public SampleReportSetting(RunType runType, VariantVariableType variableType)
        {
            this.RunType = runType;
            this.VariantVariableType = variableType;
        }

        public RunType RunType { get; }

        public VariantVariableType VariantVariableType { get; }

        public override bool Equals(object obj)
        {
            if(obj == null || obj.GetType() != GetType())
            {
                return false;
            }

            // Two settings are equal when their hashes match, and both hashes come only from the
            // two enum values.
            return ((SampleReportSetting)obj).GetHashCode() == GetHashCode();
        }

        public override int GetHashCode()
        {
            // For example, if RunType casts to 1 and VariantVariableType to 2, the hash is (713 +
            // 1) * 31 + 2 = 22136.
            return ((23 * 31) + (int)RunType) * 31 + (int)VariantVariableType;
        }
    }
}
