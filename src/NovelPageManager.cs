/*
 * Runs page transitions for a two-page novel display in which one page canvas is shown in front
 * and the other is prepared behind it. Start registers the enter and update steps for each
 * transition state with a StateMachine, and Update forwards every frame to it. A Request method
 * loads the front render image's material, sets the duration and schedules Trans or TransScroll.
 * The matching enter step shows the back render image, and the update step fades or slides the
 * front one until trans_timer reaches trans_duration. SwapPages then exchanges the fore and back
 * roles, and SetRenderImageForeOnly copies the new front page's children onto the back page.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class NovelPageManager : MonoBehaviour
{
    /// <summary>
    /// forePage and backPage always hold these two objects, one each, so "page00obj == forePage" is
    /// the test used throughout to pick the matching render image.
    /// </summary>
    private GameObject page00obj = null;
    private GameObject page01obj = null;
    private GameObject forePage = null;
    private GameObject backPage = null;
    /// <summary>
    /// Filled by GameObject.Find in SetRenderImageForeOnly and SwapPages, so the Request methods
    /// need Start to have run first.
    /// </summary>
    private GameObject page00renderImage;
    private GameObject page01renderImage;
    /// <summary>
    /// Replaced by each Request call. The fade and scroll divide by it, so a time of zero leaves
    /// the normalized values undefined.
    /// </summary>
    private float trans_duration = 1.0f;
    public Texture gray_texture;
    private float trans_timer;
    private bool is_cross;

    private enum State
    {
        Idle,
        Trans,
        TransScroll
    }

    private enum Direction
    {
        Right,
        Left,
        Upper,
        Down,
    }

    private StateMachine<State> state_machine;

    private Direction scroll_dir;

    // Use this for initialization
    void Start()
    {
        state_machine = new StateMachine<State>(this);
        page00obj = GameObject.Find("Page00Canvas");
        page01obj = GameObject.Find("Page01Canvas");
        forePage = page00obj;
        backPage = page01obj;
        state_machine.Add(State.Idle, null, null);
        state_machine.Add(State.Trans, OnEnter_Trans, Update_Trans);
        state_machine.Add(State.TransScroll, OnEnter_TransScroll, Update_TransScroll);

        SetRenderImageForeOnly();
    }

    // Update is called once per frame
    void Update()
    {
        state_machine.Update();
    }

    IEnumerator OnEnter_Trans()
    {
        trans_timer = 0.0f;

        // Gets the back page's render image. Sibling index 0 draws it first, so it sits under the
        // front image that is about to fade.
        GameObject render_image = (page00obj == forePage) ? page01renderImage : page00renderImage;
        render_image.GetComponent<RawImage>().enabled = true;
        render_image.GetComponent<RawImage>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        render_image.transform.SetSiblingIndex(0);

        backPage.SetActive(true);
        state_machine.Update();

        yield break;
    }

    void Update_Trans()
    {
        GameObject render_fore_image = (page00obj == forePage) ? page00renderImage : page01renderImage;
        // With timeScale 10 and a duration of 0.1, scaled deltaTime would end the fade after about
        // 0.01 real seconds, so unscaled time keeps it running in real time.
        if (trans_duration < 0.15f && Time.timeScale > 5.0f)
        {
            trans_timer = Mathf.MoveTowards(trans_timer, trans_duration, Time.unscaledDeltaTime);
        }
        else
        {
            trans_timer = Mathf.MoveTowards(trans_timer, trans_duration, Time.deltaTime);
        }
        if (trans_timer >= trans_duration)
        {
            SwapPages();
            state_machine.SetNextState(State.Idle);
            state_machine.Update();
        }
        else
        {
            // The front image's alpha falls as the timer rises: with duration 1.0 and timer 0.25,
            // alpha is 0.75.
            float normalized = 1.0f - trans_timer / trans_duration;
            render_fore_image.GetComponent<RawImage>().color = new Color(1.0f, 1.0f, 1.0f, normalized);
        }
    }

    /// <summary>
    /// Exchanges the fore and back roles, finds both render images again, and resets their
    /// visibility and the back page's contents.
    /// </summary>
    public void SwapPages()
    {
        bool is_00_fore = (page00obj == forePage);
        forePage = (is_00_fore) ? page01obj : page00obj;
        backPage = (is_00_fore) ? page00obj : page01obj;

        page00renderImage = GameObject.Find("RawImage00");
        page01renderImage = GameObject.Find("RawImage01");

        SetRenderImageForeOnly();
    }

    IEnumerator OnEnter_TransScroll()
    {
        trans_timer = 0.0f;

        GameObject render_image = (page00obj == forePage) ? page01renderImage : page00renderImage;
        render_image.GetComponent<RawImage>().enabled = true;
        render_image.GetComponent<RawImage>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        render_image.transform.SetSiblingIndex(0);

        backPage.SetActive(true);
        state_machine.Update();

        yield break;
    }

    void Update_TransScroll()
    {
        GameObject render_fore_image = (page00obj == forePage) ? page00renderImage : page01renderImage;
        GameObject render_back_image = (page00obj == forePage) ? page01renderImage : page00renderImage;

        trans_timer = Mathf.MoveTowards(trans_timer, trans_duration, Time.deltaTime);

        if (trans_timer >= trans_duration)
        {
            // Puts both images back at x 0 and y of minus half the height, where the slide
            // positions began, before the roles swap.
            float image_height = render_fore_image.GetComponent<RectTransform>().rect.height;

            Vector2 render_fore_pos = render_fore_image.GetComponent<RectTransform>().anchoredPosition;
            render_fore_pos.x = 0;
            render_fore_pos.y = -image_height / 2;
            render_fore_image.GetComponent<RectTransform>().anchoredPosition = render_fore_pos;

            Vector2 render_back_pos = render_back_image.GetComponent<RectTransform>().anchoredPosition;
            render_back_pos.x = 0;
            render_back_pos.y = -image_height / 2;
            render_back_image.GetComponent<RectTransform>().anchoredPosition = render_back_pos;
            SwapPages();
            state_machine.SetNextState(State.Idle);
            state_machine.Update();
        }
        else
        {
            float image_height = render_fore_image.GetComponent<RectTransform>().rect.height;
            float benchmark_width = render_fore_image.GetComponent<RectTransform>().rect.width;
    //    窓仕様  
        float image_height_by_width = benchmark_width * 1080f / 1920f;
            float image_width = benchmark_width;
            float normalized = trans_timer / trans_duration;

            Vector2 render_fore_pos = render_fore_image.GetComponent<RectTransform>().anchoredPosition;
            Vector2 render_back_pos = render_back_image.GetComponent<RectTransform>().anchoredPosition;

            switch(scroll_dir)
            {
                case Direction.Upper:
                    // The front moves by the travel distance times normalized, and the back starts
                    // one travel distance away and closes in. The ±1 terms make the two images
                    // overlap by one unit.
                    render_fore_pos.y = -image_height_by_width * normalized - image_height / 2.0f;
                    render_back_pos.y = image_height_by_width - image_height_by_width * normalized - image_height / 2.0f - 1;
                    break;
                case Direction.Down:
                    render_fore_pos.y = image_height_by_width * normalized - image_height / 2.0f;
                    render_back_pos.y = -image_height_by_width + image_height_by_width * normalized - image_height / 2.0f + 1;
                    break;
                // With width 1000 at normalized 0.5, the front sits at x 500 and the back at x
                // -499.
                case Direction.Right:
                    render_fore_pos.x = image_width * normalized;
                    render_back_pos.x = -image_width + image_width * normalized + 1;
                    break;
                case Direction.Left:
                    render_fore_pos.x = -image_width * normalized;
                    render_back_pos.x = image_width - image_width * normalized - 1;
                    break;
            }

            render_fore_image.GetComponent<RectTransform>().anchoredPosition = render_fore_pos;
            render_back_image.GetComponent<RectTransform>().anchoredPosition = render_back_pos;
        }
    }

    /// <summary>
    /// Shows the front render image at full alpha, hides the back one, refreshes the back page as a
    /// copy of the front, and deactivates the back page.
    /// </summary>
    private void SetRenderImageForeOnly()
    {
        page00renderImage = GameObject.Find("RawImage00");
        page01renderImage = GameObject.Find("RawImage01");

        GameObject fore_render_image = (page00obj == forePage) ? page00renderImage : page01renderImage;
        GameObject back_render_image = (page00obj == forePage) ? page01renderImage : page00renderImage;

        fore_render_image.GetComponent<RawImage>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        back_render_image.GetComponent<RawImage>().enabled = false;

        Backlay();

        backPage.SetActive(false);
    }

    public bool Is00ForePage()
    {
        return page00obj == forePage;
    }

    public GameObject GetForePage()
    {
        return forePage;
    }

    public GameObject GetBackPage()
    {
        return backPage;
    }

    /// <summary>
    /// Makes the back page a copy of the front page's children.
    /// </summary>
    public void Backlay()
    {
        // Object.Destroy only takes effect at the end of the frame, so counting children by index
        // still reaches every old child.
        for (int i = 0; i < backPage.transform.childCount; ++i)
        {
            Object.Destroy(backPage.transform.GetChild(i).gameObject);
        }
        // The old copies leave the page now, so a lookup by name in this frame finds the new ones.
        backPage.transform.DetachChildren();

        for (int i = 0; i < forePage.transform.childCount; ++i)
        {
            // The copy is made under backPage. Its name is then set back to the source's, because
            // Instantiate adds a clone suffix that would break lookups by name.
            var copy_object = Object.Instantiate(forePage.transform.GetChild(i).gameObject, backPage.transform);
            Transform source_trans = forePage.transform.GetChild(i);
            copy_object.name = forePage.transform.GetChild(i).gameObject.name;
            copy_object.layer = 5;
            copy_object.transform.localPosition = source_trans.transform.localPosition;
            copy_object.GetComponent<RectTransform>().anchoredPosition = source_trans.GetComponent<RectTransform>().anchoredPosition;
            copy_object.transform.localScale = source_trans.transform.localScale;
        }
    }

    /// <summary>
    /// tex and vague go to the front image material's _TransTex and _Vague properties. The state
    /// change waits for the next state machine update.
    /// </summary>
    public void RequestUniversalTransition(Texture tex, float time, float vague)
    {
        GameObject render_fore_image = (page00obj == forePage) ? page00renderImage : page01renderImage;
        render_fore_image.GetComponent<RawImage>().material.SetTexture("_TransTex", tex);
        render_fore_image.GetComponent<RawImage>().material.SetFloat("_Vague", vague);
        trans_duration = time;
        state_machine.SetNextState(State.Trans);
    }

    public void RequestCrossFadeTransition(float time)
    {
        trans_duration = time;
        GameObject render_fore_image = (page00obj == forePage) ? page00renderImage : page01renderImage;
        Material mate = render_fore_image.GetComponent<RawImage>().material;
        // Puts the same material values as RequestScrollTransition into the front image's
        // material, using gray_texture.
        mate.SetTexture("_TransTex", gray_texture);
        mate.SetFloat("_Vague", 10000f);
        state_machine.SetNextState(State.Trans);
    }

    public void RequestScrollTransition(float time, string from)
    {
        trans_duration = time;
        GameObject render_fore_image = (page00obj == forePage) ? page00renderImage : page01renderImage;
        Material mate = render_fore_image.GetComponent<RawImage>().material;
        mate.SetTexture("_TransTex", gray_texture);
        mate.SetFloat("_Vague", 10000f);
        state_machine.SetNextState(State.TransScroll);

        // from names the side the new page enters from, so "right" slides the pages left. Any
        // other string leaves the previous scroll_dir.
        switch(from)
        {
            case "right":
                scroll_dir = Direction.Left;
                break;
            case "left":
                scroll_dir = Direction.Right;
                break;
            case "top":
                scroll_dir = Direction.Upper;
                break;
            case "bottom":
                scroll_dir = Direction.Down;
                break;
        }
    }

    public bool IsTransitionState()
    {
        // True while a fade or a scroll is in progress, meaning State.Trans or State.TransScroll.
        return state_machine.GetCurrentState() == State.Trans || state_machine.GetCurrentState() == State.TransScroll;
    }

    public void SkipTrans()
    {
        // Moves the timer forward by at most 100. With duration 1 and timer 0.3 it lands on 1.0,
        // and the next update finishes the transition. With duration 150 it only reaches 100.
        trans_timer = Mathf.MoveTowards(trans_timer, trans_duration, 100f);
    }
}
