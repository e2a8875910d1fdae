/*
 * Numeric exception codes reported by device firmware. The hundreds digit groups related failures:
 * 1xx session and task, 2xx motion, 3xx firmware I/O and hardware, 4xx head, 5xx interlocks and
 * laser, 6xx acquisition settings.
 */
namespace Valvabex.Communication
{
    public enum FirmwareExceptionCode
    {
        /// <summary>
        /// Zero is the default of an unset field, so it reads as Undefined.
        /// </summary>
        Undefined = 0,
        OperationAbortedByHost = 101,
        WriteToReadOnlyParameter = 102,
        ResultQueueOverflow = 103,
        OpenDoorDetected = 104,
        PreviousSessionTimeout = 105,
        UnrecognizedParameter = 106,
        BrownoutDetected = 107,
        OperationTerminated = 108,
        AttemptToResumeActiveTask = 109,
        SessionAborted = 110,
        UnexpectedTaskEvent = 111,
        SIDAccessFailure = 112,
        InterlockFailure = 113,

        ReferencePositionLoss = 201,
        MotionControllerMessageboxFull = 202,
        MotionControllerStopForced = 203,
        ReferencePositionLossUnderrun = 204,
        AxisAlreadyInMotion = 205,
        /// <summary>
        /// No member is defined for 206, so a raw 206 cast to this enum has no name.
        /// </summary>
        DriftDetect = 207,
        StallDetect = 208,

        FirmwareReadOperationTimeout = 301,
        FirmwareWriteOperationTimeout = 302,
        FPGACorrupt = 303,
        ADCStatusInvalid = 304,

        HeadLoopbackFailure = 401,

        TouchSensorInterlockFailure = 501,
        LaserFault = 507,

        RequestedADCSamplesTooLow = 601,
        RequestedADCSamplesTooHigh = 602,
        InvalidAcquisitionChannel = 603,
        BadCapitalLetter = 604,

        CPSTooHighForPPR = 605,
        InvalidStitchSetting = 606,
    }
}
