/*
 * Declares a replay recorder: init with callback, support and readiness checks, recording start
 * and stop, sharing.
 */
using System;
using System.Collections.Generic;

namespace Utils.ReplayRecord
{
	public interface IReplayRecorder
	{
		void Init(Action<bool, string> onInitCallback);
		void DeInit();
		bool IsRecording();
		bool IsSupported();
		bool IsReadyForRecording();
		void StartRecord();
		void StopRecord(Dictionary<string, object> meta = null);
		void Share();
	}
}
