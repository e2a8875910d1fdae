/*
 * Exposes camera identity strings and live capture values as properties, and collects them into a
 * shared IParameters list for export. Identity properties carry OrcaFlashProperty and read text
 * through an unmanaged buffer. Dynamic ones carry OrcaFlashDynamicProperty and either query the
 * native library or hold values set from outside. Refresh(true) clears and rebuilds the list from
 * both groups. Refresh(false), which is also what Exported runs, merges only the dynamic group
 * into whatever the list already holds.
 */
using System;
using System.Runtime.InteropServices;
using Valvabex.Generics;

namespace Valtara.OrcaFlash4LT
{
    public class OrcaFlashProperties
    {
        #region Properties

        /// <summary>
        /// Every read makes a fresh native call, and nothing is cached between reads.
        /// </summary>
        [OrcaFlashProperty()]
        public virtual string Vendor
        {
            get
            {
                return GetModelInfo(ModelInfoIDs.DCAM_IDSTR_VENDOR);
            }
        }

        [OrcaFlashProperty()]
        public virtual string ID
        {
            get
            {
                return GetModelInfo(ModelInfoIDs.DCAM_IDSTR_CAMERAID);
            }
        }

        [OrcaFlashProperty()]
        public virtual string Model
        {
            get
            {
                return GetModelInfo(ModelInfoIDs.DCAM_IDSTR_MODEL);
            }
        }

        [OrcaFlashProperty()]
        public virtual string Version
        {
            get
            {
                return GetModelInfo(ModelInfoIDs.DCAM_IDSTR_CAMERAVERSION);
            }
        }

        [OrcaFlashProperty()]
        public virtual string VersionDriver
        {
            get
            {
                return GetModelInfo(ModelInfoIDs.DCAM_IDSTR_DRIVERVERSION);
            }
        }

        [OrcaFlashProperty()]
        public virtual string VersionModule
        {
            get
            {
                return GetModelInfo(ModelInfoIDs.DCAM_IDSTR_MODULEVERSION);
            }
        }

        [OrcaFlashProperty()]
        public virtual string VersionAPI
        {
            get
            {
                return GetModelInfo(ModelInfoIDs.DCAM_IDSTR_DCAMAPIVERSION);
            }
        }

        [OrcaFlashDynamicProperty()]
        public virtual int FrameWidth
        {
            get
            {
                return Interop.GetCaptureWidth();
            }

        }

        [OrcaFlashDynamicProperty()]
        public virtual int FrameHeight
        {
            get
            {
                return Interop.GetCaptureHeight();
            }
        }

        /// <summary>
        /// Carries neither attribute type that Refresh passes to the factory, so it is read only
        /// through direct access.
        /// </summary>
        public virtual int Status
        {
            get
            {
                return Interop.GetStatus();
            }
        }

        /// <summary>
        /// This property and SensorTemperature are plain stored values; nothing in this class
        /// assigns them.
        /// </summary>
        [OrcaFlashDynamicProperty()]
        public virtual double AverageSignal
        { get; set; }

        [OrcaFlashDynamicProperty()]
        public virtual double SensorTemperature
        { get; set; }
        #endregion

        #region Private Methods
        /// <summary>
        /// Allocates a 256-byte unmanaged buffer and lets the native call fill it. It then copies
        /// the text up to the first null byte into a managed string. The finally block frees the
        /// buffer even if the native call throws. Buffer starts as IntPtr.Zero so the free is
        /// skipped when the allocation itself fails.
        /// </summary>
        private string GetModelInfo(ModelInfoIDs ModelInfoID)
        {
            IntPtr Buffer = IntPtr.Zero;
            try
            {
                int BufferSize = 256;
                
                Buffer = Marshal.AllocHGlobal(BufferSize);
                
                Interop.GetModelInfo((int)ModelInfoID, Buffer, BufferSize);

                return Marshal.PtrToStringAnsi(Buffer);
            }
            finally
            {
                if (IntPtr.Zero != Buffer)
                {
                    Marshal.FreeHGlobal(Buffer);
                }
            }
        }
        #endregion
        #region Constructor
        public OrcaFlashProperties(OrcaFlash Host)
        {
            this.Camera = Validations.NotNull(Host, "Camera");
            // The single list is created once here and is reused and mutated by every Refresh.
            ExportedProperties = new ParameterList();
        }
        #endregion
        #region Methods
        public virtual IParameters Refresh(bool RefreshAll = true)
        {
            try
            {
                if (RefreshAll)
                {
                    // Clearing before the full merge removes entries that a previous refresh left
                    // behind.
                    ExportedProperties.Clear();
                    ExportedProperties.Merge(ParametersFactory.CreateFrom<OrcaFlashProperties>(this, null, typeof(OrcaFlashProperty), true), null, true);
                }
                
                // Runs on every call. When RefreshAll is false, identity entries from the last
                // full refresh stay as they were, and only dynamic values are updated.
                ExportedProperties.Merge(ParametersFactory.CreateFrom<OrcaFlashProperties>(this, null, typeof(OrcaFlashDynamicProperty), true), null, true);
            }
            catch (Exception ex)
            {
                // Failures are returned as an "Error" entry instead of being thrown, so entries
                // merged before the failure remain. The inner exception's message is used when
                // present, since it carries the underlying cause when one exception wraps another.
                ExportedProperties.AddAsParameter("Error", (null == ex.InnerException ? ex.Message : ex.InnerException.Message));
            }
            return ExportedProperties;
        }
        #endregion
        #region Private Properties
        IParameters ExportedProperties { get; set; }
        OrcaFlash Camera { get; set; }
        #endregion


        #region Internal Properties
        /// <summary>
        /// Each read performs a dynamic-only refresh. If no full refresh ran earlier, the returned
        /// list holds no identity entries.
        /// </summary>
        internal IParameters Exported
        {
            get
            {
                this.Refresh(false);
                return ExportedProperties;
            }
        }


        protected OrcaFlash CameraOnline
        {
            get
            {
                return Validations.NotNull<OrcaFlash>(this.Camera, "Camera offline", true);
            }
        }

        #endregion
        #region Internal Enumerations
        /// <summary>
        /// Values are sent to the native call as ints. Members without an explicit value count up
        /// by one from the previous member, so CAMERAID is 0x04000102 and VENDOR is 0x04000103. The
        /// OPTICALBLOCK group restarts at 0x04001101. Reordering or inserting members changes the
        /// IDs sent to the library.
        /// </summary>
        enum ModelInfoIDs
        {
            /// <summary>
            /// bus information, not supported
            /// </summary>
            DCAM_IDSTR_BUS = 0x04000101,
            
            /// <summary>
            /// ID string of the camera
            /// </summary>
            DCAM_IDSTR_CAMERAID,
            
            /// <summary>
            /// vendor name
            /// </summary>
            DCAM_IDSTR_VENDOR,
            
            /// <summary>
            /// model name
            /// </summary>
            DCAM_IDSTR_MODEL,
            
            /// <summary>
            /// camera version
            /// </summary>
            DCAM_IDSTR_CAMERAVERSION,
            
            /// <summary>
            /// driver version
            /// </summary>
            DCAM_IDSTR_DRIVERVERSION,
            
            /// <summary>
            /// module version
            /// </summary>
            DCAM_IDSTR_MODULEVERSION,
            
            /// <summary>
            /// DCAM-API version
            /// </summary>
            DCAM_IDSTR_DCAMAPIVERSION,
            
            /// <summary>
            /// optical block name
            /// </summary>
            DCAM_IDSTR_OPTICALBLOCK_MODEL = 0x04001101,
            
            /// <summary>
            /// optical block id
            /// </summary>
            DCAM_IDSTR_OPTICALBLOCK_ID,
            
            /// <summary>
            /// optical block description
            /// </summary>
            DCAM_IDSTR_OPTICALBLOCK_DESCRIPTION,
            
            /// <summary>
            /// optical block filter name of slot 1
            /// </summary>
            DCAM_IDSTR_OPTICALBLOCK_CHANNEL_1,
            
            /// <summary>
            /// optical block filter name of slot 2
            /// </summary>
            DCAM_IDSTR_OPTICALBLOCK_CHANNEL_2,

        }

        #endregion
    }
}
