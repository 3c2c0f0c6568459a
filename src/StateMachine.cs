using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A state machine driven by its owner's Update. SetNextState only records the request; the
/// switch happens in the next Update: the old state's exit runs, the new state becomes current,
/// then its enter coroutine starts on the owner. Update may be called again from inside an enter.
/// GetCurrentState reports a requested state from the request on, so a caller that waits on the
/// state right after its request does not see the old one.
/// </summary>
public class StateMachine<T>
{
    class StateInfo
    {
        public Func<IEnumerator> enter;
        public Action update;
        public Action exit;
    }

    MonoBehaviour owner_;
    Dictionary<T, StateInfo> states_ = new Dictionary<T, StateInfo>();
    T current_state_;
    T next_state_;
    bool has_state_;
    bool has_next_state_;
    bool enable_transite_to_same_state_;

    public StateMachine(MonoBehaviour owner)
    {
        owner_ = owner;
    }

    public void Add(T state, Func<IEnumerator> enter = null, Action update = null, Action exit = null)
    {
        states_[state] = new StateInfo { enter = enter, update = update, exit = exit };
    }

    /// <summary>
    /// A request for the current state is ignored unless SetEnableTransiteToSameState(true).
    /// </summary>
    public void SetNextState(T state)
    {
        if (has_state_ && !enable_transite_to_same_state_ && EqualityComparer<T>.Default.Equals(state, current_state_))
        {
            has_next_state_ = false;
            return;
        }
        next_state_ = state;
        has_next_state_ = true;
    }

    public void SetEnableTransiteToSameState(bool enable)
    {
        enable_transite_to_same_state_ = enable;
    }

    public T GetCurrentState()
    {
        return has_next_state_ ? next_state_ : current_state_;
    }

    public void Update()
    {
        StateInfo info;
        if (has_next_state_)
        {
            has_next_state_ = false;
            if (has_state_ && states_.TryGetValue(current_state_, out info) && info.exit != null)
                info.exit();
            current_state_ = next_state_;
            has_state_ = true;
            if (states_.TryGetValue(current_state_, out info) && info.enter != null)
                owner_.StartCoroutine(info.enter());
        }
        if (has_state_ && states_.TryGetValue(current_state_, out info) && info.update != null)
            info.update();
    }
}
