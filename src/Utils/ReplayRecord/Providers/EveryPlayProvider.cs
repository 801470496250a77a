/*
 * Adapts the Everyplay SDK to IReplayRecorder. Init subscribes to Everyplay's ReadyForRecording
 * event, calls Everyplay.Initialize, then reports success to the callback without waiting for any
 * result; DeInit removes the subscription. Queries and the start, stop and share calls go straight
 * to the static Everyplay API. StopRecord attaches the optional metadata after stopping. The ready
 * state delivered by the event is stored in a field, while IsReadyForRecording asks Everyplay
 * directly.
 */
using System.Collections.Generic;
using System;
using Utils.ReplayRecord;

namespace Utils.ReplayRecord.Providers
{
    public class EveryPlayProvider : IReplayRecorder
    {
        private bool isReadyForRecording;

        public EveryPlayProvider()
        {

        }

        public void Init(Action<bool, string> onInitCallback)
        {
            DebugWrapper.Log("EveryPlay Replay Record Provider : Init");

            // Subscribing before Initialize means the handler is already attached when
            // initialization runs.
            Everyplay.ReadyForRecording += OnReadyForRecordingCallback;
            Everyplay.Initialize();

            if (onInitCallback != null)
            {
                onInitCallback.Invoke(true, string.Empty);
            }
        }

        public void DeInit()
        {
            DebugWrapper.Log("EveryPlay Replay Record Provider : DeInit");

            // Without this, the static event would keep a reference to this provider after
            // ReplayRecordManager drops it.
            Everyplay.ReadyForRecording -= OnReadyForRecordingCallback;
        }

        public bool IsRecording()
        {
            DebugWrapper.Log("EveryPlay Replay Record Provider : IsRecording : " + Everyplay.IsRecording());

            return Everyplay.IsRecording();
        }

        public bool IsSupported()
        {
            DebugWrapper.Log("EveryPlay Replay Record Provider : IsSupported : " + Everyplay.IsSupported());

            return Everyplay.IsSupported();
        }

        public void StartRecord()
        {
            DebugWrapper.Log("EveryPlay Replay Record Provider : StartRecord");

            Everyplay.StartRecording();
        }

        public void StopRecord(Dictionary<string, object> meta = null)
        {
            DebugWrapper.Log("EveryPlay Replay Record Provider : StopRecord");

            Everyplay.StopRecording();
            // Metadata is set after stopping, and meta is null when the caller passes none.
            Everyplay.SetMetadata(meta);
        }

        public void Share()
        {
            DebugWrapper.Log("EveryPlay Replay Record Provider : Share");

            Everyplay.ShowSharingModal();
        }

        public bool IsReadyForRecording()
        {
            DebugWrapper.Log("EveryPlay Replay Record Provider : IsReadyForRecording : " + Everyplay.IsReadyForRecording().ToString());

            return Everyplay.IsReadyForRecording();
        }

        private void OnReadyForRecordingCallback(bool state)
        {
            DebugWrapper.Log("EveryPlay Replay Record Provider : OnReadyForRecordingCallback : " + state.ToString());

            isReadyForRecording = state;
        }
    }
}
