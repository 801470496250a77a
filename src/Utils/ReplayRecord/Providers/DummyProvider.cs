/*
 * A replay recorder that records nothing. Each IReplayRecorder call only writes a log line. Init
 * reports success to its callback, and the queries report supported and ready but never recording.
 * Because of this, callers can run their whole start, stop and share sequence without a real
 * recording backend.
 */
using System.Collections.Generic;
using System;
using Utils.ReplayRecord;

namespace Utils.ReplayRecord.Providers
{
    public class DummyProvider : IReplayRecorder
    {
        public DummyProvider()
        {

        }

        public void Init(Action<bool, string> onInitCallback)
        {
            DebugWrapper.Log("Dummy Replay Record Provider : Init");
            if (onInitCallback != null)
            {
                // The callback runs before Init returns, with an empty error string.
                onInitCallback.Invoke(true, string.Empty);
            }
        }

        public void DeInit()
        {
            DebugWrapper.Log("Dummy Replay Record Provider : DeInit");
        }

        public bool IsRecording()
        {
            DebugWrapper.Log("Dummy Replay Record Provider : IsRecording");

            // Returning false means ReplayRecordManager.StartRecord's not-recording check always
            // passes.
            return false;
        }

        public bool IsSupported()
        {
            DebugWrapper.Log("Dummy Replay Record Provider : IsSupported");

            return true;
        }

        public bool IsReadyForRecording()
        {
            DebugWrapper.Log("Dummy Replay Record Provider : IsReadyForRecording");

            return true;
        }

        public void StartRecord()
        {
            DebugWrapper.Log("Dummy Replay Record Provider : StartRecord");
        }

        public void StopRecord(Dictionary<string, object> meta = null)
        {
            DebugWrapper.Log("Dummy Replay Record Provider : StopRecord");
        }

        public void Share()
        {
            DebugWrapper.Log("Dummy Replay Record Provider : Share");
        }
    }
}
