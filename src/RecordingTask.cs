/*
 * One scheduled recording, stored in AppRecSettings.Settings.ScheduledTasks: when it starts, how
 * long it records, which area and inputs it uses, what happens when it ends and its status.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;

namespace IxveTor
{
    [DataContract]
    public class RecordingTask : ICloneable
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Rect.Empty records the full screen.
        /// </summary>
        [DataMember]
        public Rect RecordingRect { get; set; } = Rect.Empty;

        [DataMember]
        public bool UseWebCam { get; set; }

        [DataMember]
        public string WebCamName { get; set; }

        [DataMember]
        public bool UseSpeaker { get; set; }

        [DataMember]
        public bool UseMicrophone { get; set; }

        [DataMember]
        public RecordingCompleteAction CompleteAction { get; set; }

        [DataMember]
        public TaskStatus Status { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
