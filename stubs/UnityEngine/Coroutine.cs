// Stand-in for Unity's coroutines and yield instructions. A coroutine runs to its first yield
// when started, then resumes after Update (or at the end of the frame for WaitForEndOfFrame). A
// parent resumes in the frame its nested routine ends, but not before the next frame.
using System;
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class WaitForSecondsRealtime
	{
		internal float seconds;
		public WaitForSecondsRealtime(float time) { seconds = time; }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; } = true;
		public float progress { get { return isDone ? 1f : 0f; } }
		public bool allowSceneActivation { get; set; } = true;
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal Coroutine parent, child;
		internal bool done;
		object waiting;
		int resume_frame;
		float resume_time;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}

		internal void Stop()
		{
			if (done) return;
			done = true;
			if (child != null) child.Stop();
			Engine.Finished(this);
		}

		internal bool Ready(bool end_of_frame)
		{
			if (child != null) return false;
			if (waiting is WaitForEndOfFrame) return end_of_frame;
			if (end_of_frame) return false;
			if (waiting is WaitForSeconds) return Time.time >= resume_time;
			if (waiting is WaitForSecondsRealtime) return Time.realtimeSinceStartup >= resume_time;
			if (waiting is Coroutine) return ((Coroutine)waiting).done;
			if (waiting is AsyncOperation) return ((AsyncOperation)waiting).isDone;
			return Time.frameCount >= resume_frame;
		}

		internal void Step()
		{
			while (true)
			{
				bool more;
				try { more = routine.MoveNext(); }
				catch (Exception e) { Engine.Report(e); more = false; }
				if (!more || done)
				{
					bool was = done;
					Stop();
					if (parent != null && parent.child == this)
					{
						parent.child = null;
						if (!parent.done && !was) parent.Step();
					}
					return;
				}
				waiting = routine.Current;
				resume_frame = Time.frameCount + 1;
				if (waiting is WaitForSeconds) resume_time = Time.time + ((WaitForSeconds)waiting).seconds;
				if (waiting is WaitForSecondsRealtime) resume_time = Time.realtimeSinceStartup + ((WaitForSecondsRealtime)waiting).seconds;
				if (waiting is IEnumerator)
				{
					// A nested routine that ends at once still costs its parent the rest of the frame.
					child = Engine.StartNested(this, (IEnumerator)waiting);
					if (child.done) { child = null; waiting = null; }
				}
				return;
			}
		}
	}
}
