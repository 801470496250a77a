/*
 * A lazily created, process-wide manager that owns the current IReplayRecorder and tracks
 * recording state around it. Init must run before any call that reaches the provider. It creates
 * the provider through ProviderFactory and initializes it, logging the reported result. DeInit
 * shuts the provider down and clears the reference, so later provider calls fail with a null
 * reference. StartRecord runs only when the provider is supported, idle and ready, and marks a
 * recording as started. StopRecord acts only on a started recording, then marks it recorded for
 * IsRecorded. isEnabled is a plain flag for callers; StartRecord and StopRecord do not check it.
 */
using System.Collections.Generic;
using Utils.ReplayRecord.Providers;

namespace Utils.ReplayRecord
{
    public class ReplayRecordManager
    {
        private IReplayRecorder provider;

        private bool isRecorded;
        private bool isRecordingStarted;
        /// <summary>
        /// Starts as true; ReplayRecordController overwrites it in its Awake.
        /// </summary>
        private bool isEnabled = true;

        private ReplayRecordManager()
        {

        }

        private static ReplayRecordManager instance = null;
        public static ReplayRecordManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ReplayRecordManager();
                }

                return instance;
            }
        }

        public void Init()
        {
            provider = ProviderFactory.Instantiate();

            // The callback only logs, so a reported failure does not stop later calls from
            // reaching the provider.
            provider.Init((bool success, string error) =>
            {
                DebugWrapper.Log("Replay Record Manager : Replay Provider Was Initialized With Result : " + success);
            });
        }

        public void DeInit()
        {
            provider.DeInit();
            provider = null;
        }

        public bool IsRecording()
        {
            return provider.IsRecording();
        }

        public bool IsRecorded()
        {
            DebugWrapper.Log("Replay Record Manager : IsRecorded : " + isRecorded);

            return isRecorded;
        }

        public bool IsSupported()
        {
            return provider.IsSupported();
        }

        public bool IsReadyForRecording()
        {
            return provider.IsReadyForRecording();
        }

        public bool IsEnabled()
        {
            return isEnabled;
        }

        public void StartRecord()
        {
            if (IsSupported() && !IsRecording() && IsReadyForRecording())
            {
                provider.StartRecord();
                // Clears the previous clip's recorded flag as a new recording begins.
                isRecorded = false;
                isRecordingStarted = true;
            }
        }

        public void StopRecord(Dictionary<string, object> meta = null)
        {
            // Ignores a stop without a matching start, such as a loss when recording never began.
            if (isRecordingStarted)
            {
                provider.StopRecord(meta);
                isRecordingStarted = false;
                isRecorded = true;
            }
        }

        public void Share()
        {
            provider.Share();
        }

        public void SetEnabled(bool state)
        {
            DebugWrapper.Log("Replay Record Manager : Set Enabled : " + state);

            isEnabled = state;
        }
    }
}
