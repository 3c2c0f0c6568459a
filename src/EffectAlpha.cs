using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades an effect object out on request and then destroys it: through its CanvasGroup, or else
/// through the alpha of every Graphic below it. [leafuninit] fades over a second of game time; a
/// chapter skip asks for the fast fade, in real time, which ends within the skip's 0.5s wait.
/// </summary>
public class EffectAlpha : MonoBehaviour
{
    const float FADE_TIME = 1.0f;
    const float FAST_FADE_TIME = 0.25f;

    bool is_fading_ = false;
    bool is_fast_ = false;
    float factor_ = 1.0f;
    CanvasGroup canvas_group_;
    Graphic[] graphics_;
    float[] start_alphas_;

    public void RequestFadeOut(bool fast)
    {
        is_fast_ |= fast;
        if (is_fading_) { return; }
        is_fading_ = true;
        canvas_group_ = GetComponent<CanvasGroup>();
        graphics_ = canvas_group_ ? new Graphic[0] : GetComponentsInChildren<Graphic>(true);
        start_alphas_ = new float[graphics_.Length + 1];
        start_alphas_[0] = canvas_group_ ? canvas_group_.alpha : 1.0f;
        for (int i = 0; i < graphics_.Length; i++) { start_alphas_[i + 1] = graphics_[i].color.a; }
    }

    void Update()
    {
        if (!is_fading_) { return; }
        factor_ -= is_fast_ ? Time.unscaledDeltaTime / FAST_FADE_TIME : Time.deltaTime / FADE_TIME;
        if (factor_ < 0.0f) { factor_ = 0.0f; }
        if (canvas_group_) { canvas_group_.alpha = start_alphas_[0] * factor_; }
        for (int i = 0; i < graphics_.Length; i++)
        {
            if (!graphics_[i]) { continue; }
            Color color = graphics_[i].color;
            color.a = start_alphas_[i + 1] * factor_;
            graphics_[i].color = color;
        }
        if (factor_ <= 0.0f) { Destroy(gameObject); }
    }
}
