/*
 * Draws a full-screen RawImage overlay under the object named FadeCanvas to fade the screen to
 * black or white, or to show a snapshot of the main camera that then fades away. A fade-in raises
 * the overlay's alpha from 0 to 1 and leaves it opaque. A fade-out lowers the alpha from 1 to 0,
 * then hides the overlay and returns to NONE. Requests set the duration and type, switch the state
 * machine and call its Update at once, and this class also advances it from its own Update. The
 * overlay and the capture texture are created once and reused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

namespace MyApplication {

public class FadeManager : SingletonMonoBehaviour<FadeManager>
{
    public enum FadeTypeEnum
    {
        FADE_BLACK,
        FADE_WHITE,
        FADE_CROSS,
    }

    enum StateEnum
    {
        FADEIN,
        FADEOUT,
        NONE
    }

    StateMachine<StateEnum> stateMachine_;

    FadeTypeEnum fadeType_;
    RenderTexture m_render_texture;
    GameObject m_fade_obj;

    /// <summary>
    /// The Lerp factor is elapsed unscaled time over this duration, clamped by Mathf.Lerp to 0..1,
    /// so with 0.5 s an elapsed 0.25 s gives alpha 0.5.
    /// </summary>
    float fadetime_ = 0.5f;
    float fadecurrenttime_;
    /// <summary>
    /// Counts frames that hold full alpha at the start of a fade-out before elapsed time starts
    /// counting.
    /// </summary>
    int fadeout_delay_frame_;

    void Start()
    {
        stateMachine_ = new StateMachine<StateEnum>(this);
        stateMachine_.Add(StateEnum.FADEIN, OnEnter_FadeIn, Update_FadeIn);
        stateMachine_.Add(StateEnum.FADEOUT, OnEnter_FadeOut, Update_FadeOut);
        stateMachine_.Add(StateEnum.NONE);
        stateMachine_.SetNextState(StateEnum.NONE);
        fadeType_ = FadeTypeEnum.FADE_BLACK;
    }

    void Update()
    {
        if (stateMachine_ != null)
            stateMachine_.Update();
    }

    IEnumerator OnEnter_FadeIn()
    {
        fadecurrenttime_ = 0;

        switch (fadeType_)
        {
        case FadeTypeEnum.FADE_BLACK:
            SetFadeObject();
            m_fade_obj.GetComponent<RawImage>().color = new Color(0, 0, 0, 0);
            break;
        case FadeTypeEnum.FADE_WHITE:
            SetFadeObject();
            m_fade_obj.GetComponent<RawImage>().color = new Color(1, 1, 1, 0);
            break;
        case FadeTypeEnum.FADE_CROSS:
            SetFadeObject();
            // A cross fade starts fully opaque over the captured image, and Update_FadeIn leaves
            // it there.
            m_fade_obj.GetComponent<RawImage>().color = new Color(1, 1, 1, 1);
            break;
        }

        yield return null;

    }

    /// <summary>
    /// True until elapsed time reaches fadetime_; a finished fade-in stays in FADEIN while this
    /// returns false.
    /// </summary>
    internal bool isChanging(){
        return (this.fadecurrenttime_ < this.fadetime_);
    }
    /// <summary>
    /// Only black and white fades animate here, and nothing ends the state, so the opaque overlay
    /// stays until a fade-out or a request of another type.
    /// </summary>
    void Update_FadeIn()
    {
        fadecurrenttime_ += Time.unscaledDeltaTime;

        switch (fadeType_)
        {
        case FadeTypeEnum.FADE_BLACK:
        case FadeTypeEnum.FADE_WHITE:
            if (m_fade_obj)
                m_fade_obj.GetComponent<RawImage>().color =
                new Color(
                    m_fade_obj.GetComponent<RawImage>().color.r,
                    m_fade_obj.GetComponent<RawImage>().color.g,
                    m_fade_obj.GetComponent<RawImage>().color.b,
                    Mathf.Lerp(0.0f, 1.0f, fadecurrenttime_ / fadetime_));
            break;
        }
    }

    IEnumerator OnEnter_FadeOut()
    {
        fadecurrenttime_ = 0;

        switch (fadeType_)
        {
        case FadeTypeEnum.FADE_BLACK:
            SetFadeObject();
            m_fade_obj.GetComponent<RawImage>().color = new Color(0, 0, 0, 1);
            break;
        case FadeTypeEnum.FADE_WHITE:
            SetFadeObject();
            m_fade_obj.GetComponent<RawImage>().color = new Color(1, 1, 1, 1);
            break;
        case FadeTypeEnum.FADE_CROSS:
            SetFadeObject();
            m_fade_obj.GetComponent<RawImage>().color = new Color(1, 1, 1, 1);
            break;
        }

		// Update_FadeOut only counts this down while it is 0 or more, so elapsed time stays 0 for
		// three calls and alpha is drawn at 1 for four calls before it falls.
		fadeout_delay_frame_ = 2;

        yield return null;

    }

    void Update_FadeOut()
    {        
        switch (fadeType_)
        {
        case FadeTypeEnum.FADE_BLACK:
        case FadeTypeEnum.FADE_WHITE:
            m_fade_obj.GetComponent<RawImage>().color = 
                new Color(
                    m_fade_obj.GetComponent<RawImage>().color.r,
                    m_fade_obj.GetComponent<RawImage>().color.g,
                    m_fade_obj.GetComponent<RawImage>().color.b, 
                    Mathf.Lerp(1.0f, 0.0f, 
                        fadecurrenttime_ / fadetime_));
            break;
        case FadeTypeEnum.FADE_CROSS:
            m_fade_obj.GetComponent<RawImage>().color = 
                new Color(1, 1, 1, 
                    Mathf.Lerp(1.0f, 0.0f, 
                        fadecurrenttime_ / fadetime_));
            break;
        }

		if (fadeout_delay_frame_ < 0)
			fadecurrenttime_ += Time.unscaledDeltaTime;
		else
			fadeout_delay_frame_--;	

        // Once elapsed time passes fadetime_ the overlay is deactivated, not destroyed, and the
        // state returns to NONE.
        if (fadecurrenttime_ > fadetime_)
        {
            DestroyFadeObject();
            stateMachine_.SetNextState(StateEnum.NONE);
        }        


    }

    public bool IsFadeInState()
    {
        return stateMachine_.GetCurrentState() == StateEnum.FADEIN;
    }

    /// <summary>
    /// A request of a new type first deactivates the overlay and forces NONE, so the FADEIN entry
    /// runs again with the new colour or a fresh capture. The same type while already in FADEIN is
    /// ignored, though fadetime_ has already been changed by then.
    /// </summary>
    public void RequestFadeIn(FadeTypeEnum fadetype, float fadetime = 0.5f)
    {
        fadetime_ = fadetime;
        if (fadetime_ < 0.001f)
        {
            fadetime_ = 0.001f;
        }

        //タイプが異なる場合、フェードダイレクトに移行
        if (fadeType_ != fadetype)
        {
            DestroyFadeObject();
            stateMachine_.SetNextState(StateEnum.NONE);
            stateMachine_.Update();
        }
        else if (stateMachine_.GetCurrentState() == StateEnum.FADEIN)
        {

            return;
        }

        // The type is set before the state switch because the FADEIN entry reads fadeType_ to pick
        // the colour.
        fadeType_ = fadetype;
        stateMachine_.SetNextState(StateEnum.FADEIN);
        stateMachine_.Update();
    }

    public void RequestFadeOut(float fadetime = 0.5f)
    {
        fadetime_ = fadetime;
        if (fadetime_ < 0.001f)
        {
            fadetime_ = 0.001f;
        }

        if (stateMachine_ != null)
        {
            stateMachine_.SetNextState(StateEnum.FADEOUT);
            stateMachine_.Update();
        }
    }

    void SetFadeObject()
    {
        // An active overlay is left as it is, so no new capture or layout happens while it is
        // shown.
        if (m_fade_obj != null && m_fade_obj.activeInHierarchy) {
            return;
        }
        if (!m_fade_obj)
        {
            m_fade_obj = new GameObject("_BlackFader", typeof(RectTransform));
            m_fade_obj.AddComponent<RawImage>();

			// The overlay is parented to FadeCanvas, which must exist when the first fade starts.
			m_fade_obj.transform.SetParent(GameObject.Find("FadeCanvas").transform);

            if (m_fade_obj.GetComponent<RawImage>()) {
				// Raycasts are turned off so the overlay does not block clicks on the UI beneath
				// it.
				m_fade_obj.GetComponent<RawImage>().raycastTarget = false;
			}

        }
		m_fade_obj.SetActive(true);

		RectTransform rect = m_fade_obj.GetComponent<RectTransform>();
		// Stretches the overlay over its whole parent with zero offsets.
		rect.anchorMax = new Vector2(1, 1);
		rect.anchorMin = new Vector2(0, 0);
		rect.offsetMax = new Vector2(0, 0);
		rect.offsetMin = new Vector2(0, 0);
		rect.localScale = new Vector3(1, 1, 1);
		rect.anchoredPosition = new Vector2(0, 0);

        if (fadeType_ == FadeTypeEnum.FADE_CROSS)
        {
            Capture();
            m_fade_obj.GetComponent<RawImage>().texture = m_render_texture;
        }
        else
        {
            m_fade_obj.GetComponent<RawImage>().texture = null;
        }

    }

    void DestroyFadeObject()
    {
        if (m_fade_obj)
            m_fade_obj.SetActive(false);
    }

    private void Capture()
    {

        // The texture is made once at the screen size of that moment and reused for every later
        // capture.
        if (m_render_texture == null)
        {
            m_render_texture = new RenderTexture(Screen.width, Screen.height, 24);
        }

        int allCameraCount = Camera.allCamerasCount;
        for (int i = 0; i < allCameraCount; i++)
        {
            Camera cam = Camera.allCameras[i];
            
            // Only cameras tagged MainCamera are drawn; each renders into the shared texture and
            // then gets its own target back.
            if (cam.tag != "MainCamera")
                continue;
            
            RenderTexture backupRT = cam.targetTexture;
            
            cam.targetTexture = m_render_texture;
            cam.Render();
            cam.targetTexture = backupRT;
        }
    }
}

}
