// Stand-in for the Unity 4 engine's UnityEngine.Coroutine: a running IEnumerator and what it waits for.
using System;
using System.Collections;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal string methodName;
		internal bool done;
		object wait;
		float resumeAt;
		int lastFrame;

		internal Coroutine()
		{
		}

		// Runs the routine to its next yield.
		internal void MoveNext()
		{
			lastFrame = Time.frameCount;
			bool more;
			try {
				more = routine.MoveNext();
			} catch (Exception e) {
				EnginePlayer.Report(e);
				more = false;
			}
			if (!more) {
				done = true;
				return;
			}
			wait = routine.Current;
			if (wait is WaitForSeconds) resumeAt = Time.time + ((WaitForSeconds)wait).seconds;
		}

		// Whether what it waits for has come, in the pass after Update or the one at the end of the frame.
		internal bool Ready(bool endOfFrame)
		{
			if (wait is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame || lastFrame == Time.frameCount) return false;
			if (wait is WaitForSeconds) return Time.time >= resumeAt;
			if (wait is Coroutine) return ((Coroutine)wait).done;
			if (wait is WWW) return ((WWW)wait).isDone;
			return true;
		}
	}
}
