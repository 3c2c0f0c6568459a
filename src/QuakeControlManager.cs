/*
 * Play looks up both images, saves their resting local positions and starts a countdown; each
 * Update moves them by one shared random offset, and Stop restores the saved positions and clears
 * targets_, which marks that no shake is running.
 */
using UnityEngine;

/// <summary>
/// Shakes the novel scene's two page images ("RawImage00", "RawImage01") for a while, up to
/// vmax pixels up and down and hmax pixels sideways, then puts them back.
/// </summary>
public class QuakeControlManager : SingletonMonoBehaviour<QuakeControlManager>
{
    static readonly string[] target_names_ = { "RawImage00", "RawImage01" };

    Transform[] targets_;
    Vector3[] base_positions_;
    float time_left_;
    float vmax_;
    float hmax_;

    public void Play(float seconds, float vmax, float hmax)
    {
        // Putting back images moved by a running shake first means the positions saved below are
        // resting ones, not shaken ones.
        Stop();
        targets_ = new Transform[target_names_.Length];
        base_positions_ = new Vector3[target_names_.Length];
        for (int i = 0; i < target_names_.Length; i++)
        {
            GameObject obj = GameObject.Find(target_names_[i]);
            // An image that is not found leaves a null slot, which Update and Stop skip.
            if (obj)
            {
                targets_[i] = obj.transform;
                base_positions_[i] = obj.transform.localPosition;
            }
        }
        time_left_ = seconds;
        vmax_ = vmax;
        hmax_ = hmax;
    }

    void Update()
    {
        if (targets_ == null)
        {
            return;
        }
        time_left_ -= Time.deltaTime;
        if (time_left_ <= 0)
        {
            Stop();
            return;
        }
        // Both images get the same offset so they move together; with hmax 5 the x shift falls
        // between -5 and 5.
        Vector3 offset = new Vector3(Random.Range(-hmax_, hmax_), Random.Range(-vmax_, vmax_), 0);
        for (int i = 0; i < targets_.Length; i++)
        {
            if (targets_[i])
            {
                targets_[i].localPosition = base_positions_[i] + offset;
            }
        }
    }

    void Stop()
    {
        if (targets_ == null)
        {
            return;
        }
        for (int i = 0; i < targets_.Length; i++)
        {
            if (targets_[i])
            {
                targets_[i].localPosition = base_positions_[i];
            }
        }
        // With targets_ null, Update does nothing until the next Play.
        targets_ = null;
    }
}
