/*
 * Drives replay recording from battle events. Awake initializes the shared ReplayRecordManager and
 * enables it only when recording is turned on in settings and the first-time flow is finished. It
 * then subscribes to the battle start, win and loss events; OnDestroy unsubscribes and
 * deinitializes the manager. A battle start only sets a pending flag. Update starts recording on
 * the first frame where the manager is enabled, supported and ready. Win and loss stop the
 * recording with metadata describing the result.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils.ReplayRecord.Providers;

namespace Utils.ReplayRecord
{
    public class ReplayRecordController : MonoBehaviour
    {
        /// <summary>
        /// A pending start request, set by OnBattleStart and cleared once StartRecord has been
        /// called.
        /// </summary>
        private bool isRecord;

        public ReplayRecordController()
        {

        }

        private void Awake()
        {
            ReplayRecordManager.Instance.Init();
            // The enabled state is fixed when this component wakes; a later settings change needs
            // another SetEnabled call.
            ReplayRecordManager.Instance.SetEnabled(Settings.Instance.recordingEnabled && FirstTimeFlow.Instance.GetCurrentState() == FirstTimeFlow.FlowState.AllDone);

            EventManager.Attach<BattleManager.StartBattleEvent>(OnBattleStart);
            EventManager.Attach<BattleManager.BattleWonEvent>(OnBattleWon);
            EventManager.Attach<BattleManager.BattleLostEvent>(OnBattleLost);
        }

        private void OnDestroy()
        {
            EventManager.Detach<BattleManager.StartBattleEvent>(OnBattleStart);
            EventManager.Detach<BattleManager.BattleWonEvent>(OnBattleWon);
            EventManager.Detach<BattleManager.BattleLostEvent>(OnBattleLost);
            ReplayRecordManager.Instance.DeInit();
        }

        private void Update()
        {
            // Polling every frame covers a provider that is not yet ready when the battle starts.
            if (ReplayRecordManager.Instance.IsEnabled() && isRecord && ReplayRecordManager.Instance.IsSupported() && ReplayRecordManager.Instance.IsReadyForRecording())
            {
                DebugWrapper.Log("Replay Record Controller : Start Record In Update");

                ReplayRecordManager.Instance.StartRecord();
                // The flag is cleared unconditionally; the manager still skips the start if a
                // recording is already running.
                isRecord = false;
            }
        }

        private void OnBattleStart(BattleManager.StartBattleEvent e)
        {
            DebugWrapper.Log("Replay Record Controller : OnStartBattle And Start Trying Record");

            if (ReplayRecordManager.Instance.IsEnabled() && ReplayRecordManager.Instance.IsSupported())
            {
                isRecord = true;
            }
        }

        private void OnBattleWon(BattleManager.BattleWonEvent e)
        {
            DebugWrapper.Log("Replay Record Controller : OnStopRecord While Battle Won");

            if (ReplayRecordManager.Instance.IsEnabled() && ReplayRecordManager.Instance.IsSupported())
            {
                // A win against 3 enemies, for example, stores Battle Result "Win", Enemy Count 3
                // and the event's duration.
                Dictionary<string, object> meta = new Dictionary<string, object>()
                {
                        { "Battle Result", "Win" },
                        { "Enemy Count", e.enemyCount },
                        { "Battle Duration", e.duration }
                };
                ReplayRecordManager.Instance.StopRecord(meta);
            }
        }

        private void OnBattleLost(BattleManager.BattleLostEvent e)
        {
            DebugWrapper.Log("Replay Record Controller : OnStopRecord While Battle Lost");

            if (ReplayRecordManager.Instance.IsEnabled())
            {
                Dictionary<string, object> meta = new Dictionary<string, object>()
                {
                        { "Battle Result", "Lose" }
                };
                // StopRecord has no effect unless the manager actually started a recording.
                ReplayRecordManager.Instance.StopRecord(meta);
            }
        }
    }
}
