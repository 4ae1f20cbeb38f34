/*
 * The auto-stop setting, stored as AppRecSettings.Settings.AutoStopSettings: when it is on, a
 * recording stops after Duration and then CompleteAction runs.
 */
using System;
using System.Runtime.Serialization;

namespace IxveTor
{
    [DataContract]
    public class RecordingAutoStop : ICloneable
    {
        [DataMember]
        public bool IsAutoStop { get; set; }

        [DataMember]
        public TimeSpan Duration { get; set; }

        [DataMember]
        public RecordingCompleteAction CompleteAction { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
