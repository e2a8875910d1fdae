/*
 * Capture device states that can be serialized as data contracts, plus alias names that share
 * their values.
 */
using System.Runtime.Serialization;

namespace Valvabex.Generics.Imaging
{
    [DataContract(Namespace="")]
    public enum CaptureMode
    {
        [EnumMember]
        Uninitialized = 0,

        [EnumMember]
        Idle = 1,

        [EnumMember]
        Busy = 2,

        [EnumMember]
        Streaming = 3,

        [EnumMember]
        Aborting = 4,

        // Names the camera classes (Valtara.OrcaFlash4LT) use for the states above.
        Offline = Uninitialized,
        /// <summary>
        /// Aliases reuse the underlying numbers, so Ready and Available compare equal to Idle; only
        /// the first five names carry EnumMember.
        /// </summary>
        Available = Idle,
        Ready = Idle,
        Capturing = Busy,
        Abort = Aborting
    }
}
