namespace Valvabex.Portal.Model
{
    public enum ExportType
    {
        EXCEL = 0,
        PDF = 1,
    }

    public enum RunState
    {
        Ready = 0,
        Processing = 1,
        Aborted = 2,
        Completed = 3,
    }

    public enum RunType
    {
        PreProcessing = 0,
        Extraction = 1,
        PostProcessing = 2,
        Miscellaneous = 3,
    }

    public enum SampleRecordPositionType
    {
        Input = 0,
        Output = 1,
    }

    public enum VariantVariableType
    {
        Undefined = 0,
        User = 1,
        Fixed = 2,
        SampleTracking = 3,
        ReagentTracking = 4,
    }
}
