/*
 * Shows and hides this object by playing a uTweener forward or in reverse, copying the uTweenAlpha
 * value onto the CanvasGroup each frame. is_disp_ holds the intended state; Start applies it
 * instantly, and disp and hide start a tween only when that state changes.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using uTools;
using UnityEngine.EventSystems;
using MyApplication;

public class TweenDispControl : MonoBehaviour {
	private bool is_disp_;
	private CanvasGroup myCanvasGroup;
	private uTweenAlpha myUTweenAlpha;
	private uTweener myUTweener;
	private bool initialized;

	// Use this for initialization
	public virtual void Start () {
		change_immediate();
	}

	/// <summary>
	/// Components are looked up once, on the first call from any entry point, so these methods can
	/// run before Start.
	/// </summary>
	private void InitCachedComponents()
	{
		if(initialized)	return;

		myCanvasGroup = GetComponent<CanvasGroup>();
		myUTweenAlpha = GetComponent<uTweenAlpha>();
		myUTweener = GetComponent<uTweener>();
		
		initialized = true;
	}

	public void Update()
	{
		InitCachedComponents();
		if (myCanvasGroup && myUTweenAlpha) {
			myCanvasGroup.alpha = myUTweenAlpha.alpha;
		}
	}

	//TweenずにDispさせたい時
	public virtual void change_immediate()
	{
		InitCachedComponents();

		if (is_disp_)
		{
			// Playing with zero duration jumps the tween to its end state; the saved duration is
			// restored for later animated plays.
			float duration = myUTweener.duration;
			myUTweener.duration = 0f;
			myUTweener.Play(uTools.PlayDirection.Forward);
			myUTweener.duration = duration;
		}
		else
		{
			float duration = myUTweener.duration;
			myUTweener.duration = 0f;
			myUTweener.Play(uTools.PlayDirection.Reverse);
			myUTweener.duration = duration;
		}
	}

	/// <summary>
	/// Reads the tweener's enabled state without caching components, so some earlier call must have
	/// cached them.
	/// </summary>
	public virtual bool is_moving()
	{
		return myUTweener.enabled;
	}

	public virtual void disp()
	{
		InitCachedComponents();

		//表示中だったら何もしない
		if (is_disp_)
		{
			return;
		}

		is_disp_ = true;
		myUTweener.Play(uTools.PlayDirection.Forward);
	}
	public virtual void hide()
	{
		InitCachedComponents();

		//表示していなかったら、何もしない
		if (is_disp_ == false)
		{
			return;
		}
		is_disp_ = false;
		myUTweener.Play(uTools.PlayDirection.Reverse);
	}
	public bool is_disp(){
		return is_disp_;
	}
}
