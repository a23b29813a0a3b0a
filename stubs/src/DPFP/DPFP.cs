// Stand-in for the DigitalPersona SDK (DPFP): the members that 005 calls, on the touch folder.
using System;
using System.Linq;
using System.Text;

namespace DPFP
{
    /// <summary>The raw data of one touch.</summary>
    public class Sample
    {
        internal readonly byte[] Data;
        internal Sample(string finger) { Data = Encoding.UTF8.GetBytes(finger); }
    }

    /// <summary>The features of one sample; equal data, same finger.</summary>
    public class FeatureSet
    {
        internal byte[] Data = new byte[0];
        public void Serialize(ref byte[] bytes) { bytes = (byte[])Data.Clone(); }
        public void DeSerialize(byte[] bytes) { Data = (byte[])bytes.Clone(); }
    }

    /// <summary>An enrolled finger.</summary>
    public class Template
    {
        internal byte[] Data = new byte[0];
        public void Serialize(ref byte[] bytes) { bytes = (byte[])Data.Clone(); }
        public void DeSerialize(byte[] bytes) { Data = (byte[])bytes.Clone(); }
    }
}

namespace DPFP.Capture
{
    public enum Priority { Low, Normal, High }

    public enum CaptureFeedback { None, Good }

    /// <summary>The readers attached: one while the touch folder exists.</summary>
    public class ReadersCollection
    {
        public int Count { get { return Stubs.Touches.Connected ? 1 : 0; } }
    }

    public interface EventHandler
    {
        void OnComplete(object Capture, string ReaderSerialNumber, Sample Sample);
        void OnFingerGone(object Capture, string ReaderSerialNumber);
        void OnFingerTouch(object Capture, string ReaderSerialNumber);
        void OnReaderConnect(object Capture, string ReaderSerialNumber);
        void OnReaderDisconnect(object Capture, string ReaderSerialNumber);
        void OnSampleQuality(object Capture, string ReaderSerialNumber, CaptureFeedback CaptureFeedback);
    }

    /// <summary>While capturing, each finger file in the touch folder is one completed sample.</summary>
    public class Capture
    {
        const string Serial = "STUB-DP-1";
        System.Threading.Timer timer;
        object access = new object();

        public Capture(Priority priority) { }

        public EventHandler EventHandler { get; set; }

        public void StartCapture()
        {
            lock (access)
                if (timer == null)
                    timer = new System.Threading.Timer(Poll, null, 100, 100);
        }

        public void StopCapture()
        {
            lock (access)
            {
                if (timer != null) timer.Dispose();
                timer = null;
            }
        }

        void Poll(object state)
        {
            lock (access)
            {
                if (timer == null) return;
                string finger = Stubs.Touches.Take("finger");
                if (finger == null) return;
                EventHandler.OnFingerTouch(this, Serial);
                EventHandler.OnComplete(this, Serial, new Sample(finger));
                EventHandler.OnFingerGone(this, Serial);
            }
        }
    }
}

namespace DPFP.Processing
{
    public enum DataPurpose { Enrollment, Verification }

    public class FeatureExtraction
    {
        /// <summary>
        /// Feedback here is always Good, and the features are a copy of the sample's bytes. The SDK
        /// extracts real features and can report a poor sample.
        /// </summary>
        public void CreateFeatureSet(Sample sample, DataPurpose purpose, ref DPFP.Capture.CaptureFeedback feedback, ref FeatureSet features)
        {
            features = new FeatureSet { Data = (byte[])sample.Data.Clone() };
            feedback = DPFP.Capture.CaptureFeedback.Good;
        }
    }

    /// <summary>
    /// The template is Ready after FeaturesNeeded feature sets of one finger; a different finger
    /// starts the enrolment again.
    /// </summary>
    public class Enrollment
    {
        public enum Status { Unknown, Insufficient, Failed, Ready }

        public const int FeaturesNeeded = 4;
        byte[] finger;
        int count;

        public Enrollment() { Clear(); }

        public Status TemplateStatus { get; private set; }

        public Template Template { get; private set; }

        public void Clear()
        {
            finger = null;
            count = 0;
            Template = null;
            TemplateStatus = Status.Unknown;
        }

        public void AddFeatures(FeatureSet features)
        {
            if (TemplateStatus == Status.Ready) return;
            if (finger == null || !finger.SequenceEqual(features.Data))
            {
                finger = features.Data;
                count = 0;
            }
            if (++count < FeaturesNeeded)
            {
                TemplateStatus = Status.Insufficient;
                return;
            }
            Template = new Template { Data = finger };
            TemplateStatus = Status.Ready;
        }
    }
}

namespace DPFP.Verification
{
    public class Verification
    {
        public class Result
        {
            public bool Verified;
        }

        public void Verify(FeatureSet features, Template template, ref Result result)
        {
            result.Verified = features.Data.SequenceEqual(template.Data);
        }
    }
}
