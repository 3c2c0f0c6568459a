/*
 * Shows the fast-forward, auto-play and spinning indicators for the novel scene from the event
 * script's state. Start caches the three child indicators and the playback and scene roots by
 * name. Update does nothing until SetEventScriptParser supplies a parser; after that, each frame
 * it computes the fast and auto conditions and shows or hides the indicators to match.
 */
using UnityEngine;
using MyApplication.Event;
using MyApplication;

namespace MyApplication
{
    public class AutoPlayUI : MonoBehaviour
    {
        private EventScriptParser event_script;
        private NovelSceneMain novelscene_main;
        private UI_Playback playback_ui;

        private TweenDispControl fast_;
        private TweenDispControl rotary_;
        private TweenDispControl auto_;

        // Use this for initialization
        void Start()
        {
            fast_   = transform.Find("Fast"  ).GetComponent<TweenDispControl>();
            rotary_ = transform.Find("Rotary").GetComponent<TweenDispControl>();
            auto_   = transform.Find("Auto"  ).GetComponent<TweenDispControl>();

            playback_ui    = GameObject.Find("UI_Playback_Root").GetComponent<UI_Playback>();
			novelscene_main = GameObject.Find("NovelSceneRoot").GetComponent<NovelSceneMain>();
        }

        // Update is called once per frame
        void Update()
        {
            // Unity's object check also treats a parser that has since been destroyed as missing.
            if(!event_script) {
                return;
            }

            // Disabled input suppresses both indicators even while skipping or in auto mode.
            bool fast_flag = (novelscene_main.ForceSkipFlag || event_script.IsSkipMode || playback_ui.IsFastButtonPressing()) && (!event_script.IsInputDisabled);
            bool auto_flag = event_script.IsAutoMode && event_script.CanSkip && (!event_script.IsInputDisabled);
			
			// disp or hide is called only when the wanted state differs from what is shown.
			if(auto_flag != auto_.is_disp()) {
                if(auto_flag) {
                    auto_.disp();
                } else {
                    auto_.hide();
                }
            }

            if(fast_flag != fast_.is_disp()) {
                if(fast_flag) {
                    fast_.disp();
                } else {
                    fast_.hide();
                }
            }

            // Fast takes precedence over auto. The spin is -2 degrees per 0.1666 s, about -12
            // deg/s, ten times that in skip mode; auto spins at about -18 deg/s.
            if(fast_flag) {
                rotary_.GetComponent<RectTransform>().AddLocalEulerAngleZ(-2.0f * Time.deltaTime/0.1666f * (event_script.IsSkipMode? 10.0f: 1.0f));
                rotary_.disp();
            } else if(auto_flag) {
                rotary_.GetComponent<RectTransform>().AddLocalEulerAngleZ(-3.0f * Time.deltaTime/0.1666f);
                rotary_.disp();            
            } else {
                rotary_.hide();
            }
        }
        public void SetEventScriptParser(MyApplication.Event.EventScriptParser event_script)
        {
            this.event_script = event_script;
        }
    }
}
