namespace Valvabex.Portal.Model
{
    public enum ExportType
    {
        EXCEL = 0,
        PDF = 1,
        Excel = EXCEL,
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
        // Names the callers use: the stations before and after the extraction instrument; the
        // robotic pre-processing station's runs feed the extraction instrument's trays (Sample runs).
        PreExtractionStation = PreProcessing,
        PostExtractionStation = PostProcessing,
        Maxwell = Extraction,
        Sample = PreProcessing,
        Robotic = PreProcessing,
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
        // Names the report screens use: template settings (None..ReagentTrackingInfo) and the
        // column groups they bring in (General: user, Run: fixed, Sample/Kit: sample/reagent tracking).
        None = Undefined,
        UserParameter = User,
        FixedParameter = Fixed,
        SampleTrackingInfo = SampleTracking,
        ReagentTrackingInfo = ReagentTracking,
        General = User,
        Run = Fixed,
        Sample = SampleTracking,
        Kit = ReagentTracking,
    }
}
