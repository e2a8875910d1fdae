namespace Valvabex.Instruments.Ares
{
    using System;
    using System.Runtime.Serialization;
    using Valvabex.Generics;

    /// <summary>
    /// Whether the deck camera's cartridge detection is used on sample entry and before a run;
    /// stored with the other settings (AresSettingsHelper).
    /// </summary>
    [DataContract]
    public class VisionSystemSettings : IIdentifiable
    {
        [DataMember]
        public bool AllowVisionSystem { get; set; }

        [DataMember]
        public Guid ID { get; set; }
    }
}
