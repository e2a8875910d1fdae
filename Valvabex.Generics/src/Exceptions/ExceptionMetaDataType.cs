namespace Valvabex.Generics.Exceptions
{
    public enum ExceptionMetaDataType
    {
        TimeStamp = 0,
        FullStackTrace = 1,
        FullTypeName = 2,
        Origin = 3,
        CommandName = 4,
        ExceptionCode = 5,
        ProtocolName = 6,
        Script = 7,

        Firmware_ExceptionCode = 8,
        IO_PortNumber = 9,
        IO_PortOutputID = 10,
        Motion_AxisID = 11,

        Authentication = 12,

        ObjectID = 13
    }

    /// <summary>
    /// Default and SelfInitiated take the implicit values 0 and 1; App marks an exception raised
    /// on the application's request (such as a user abort).
    /// </summary>
    public enum ExceptionMetaDataOrigin
    {
        Default,
        SelfInitiated,
        App
    }

}
