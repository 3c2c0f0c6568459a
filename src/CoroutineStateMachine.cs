/*
 * Base component that runs one state coroutine at a time. SetNextState starts a routine at once
 * when none is running and otherwise queues it, and the queued one starts when the running routine
 * finishes. Only one routine is queued, so a second SetNextState before the switch replaces the
 * first.
 */
using UnityEngine;
using System.Collections;

public class CoroutineStateMachine : MonoBehaviour {

    private IEnumerator current_coroutine_;
    private IEnumerator next_coroutine_;

    protected void SetNextState(IEnumerator routine)
    {
        next_coroutine_ = routine;
        if (current_coroutine_ == null)
        {
            StartCoroutine(StateCoroutine(routine));
            next_coroutine_ = null;
        }
    }

    protected bool IsNextStateSetted()
    {
        if (next_coroutine_ != null) return true;
        else return false;
    }

    /// <summary>
    /// current_coroutine_ holds the running state until it ends, so a SetNextState meanwhile is
    /// queued.
    /// </summary>
    IEnumerator StateCoroutine(IEnumerator routine)
    {
        current_coroutine_ = routine;
        yield return StartCoroutine(routine);
        current_coroutine_ = null;

        if (next_coroutine_ != null)
        {
            StartCoroutine(StateCoroutine(next_coroutine_));
            next_coroutine_ = null;
        }
    }
}
