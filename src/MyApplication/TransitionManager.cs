/*
 * Runs a singleton scene-transition controller built on a state machine with FADEIN and FADEOUT
 * states. A request records its target in nextScene_ (novel requests also fill
 * novelscene_init_data_), starts a fade and enters FADEIN. Update ticks the machine each frame.
 * Once FadeManager stops changing, Update_FadeIn loads the target, clears nextScene_ and switches
 * to FADEOUT, whose entry requests a fade-out. IsChanging reports true in every state except
 * FADEOUT.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;



namespace MyApplication
{
    public class TransitionManager : SingletonMonoBehaviour<TransitionManager>
    {
        /// <summary>
        /// This object holds the parameters that the novel scene reads. It is one shared instance,
        /// overwritten by each RequestNovelScene call.
        /// </summary>
        public class NovelSceneInitData
        {
            public string script_name;
            public string jump_target;
            public int savedata_index;
            public bool is_back_load;
            public NovelSceneInitData()
            {
                script_name = string.Empty;
                jump_target = string.Empty;
                // -1 is the default save index; the RequestNovelScene doc ties it to visual mode.
                savedata_index = -1;
            }
            public NovelSceneInitData(string script_name, string jump_target)
            {
                this.script_name = script_name;
                this.jump_target = jump_target;
                this.savedata_index = -1;
            }
        }
        public List<BinarySerializerStack> back_target_stack_ = new List<BinarySerializerStack>();
        // スタックに新しくシリアライザを突っ込む前とバックロード復帰前にトランジションマネージャーでフラグをたてる。
        public bool back_jump_saved_flag_ = false;

        /// <summary>
        /// SCENE_INVALID means no pending target. Update_FadeIn falls through its default case for
        /// it and resets to it after each load.
        /// </summary>
        private enum SceneTypeEnum
        {
            TITLE_SCENE,
            BACK_FROM_BATTLE,
            NOVEL_SCENE,
            BATTLE_SCENE,

            SCENE_INVALID
        }
        private enum StateEnum
        {
            BATTLE_IN,
            FADEIN,
            FADEOUT
        }

        public class BinarySerializerStack : BinarySerializer
        {
            public bool reserved_flag;
        }
        public NovelSceneInitData novelscene_init_data_ = new NovelSceneInitData();

        private StateMachine<StateEnum> stateMachine;
        private SceneTypeEnum nextScene_ = SceneTypeEnum.SCENE_INVALID;
        private GameObject stageRoot_ = null;
        private float battle_in_time_;
        private bool is_battle_active_;


        void Start()
        {
            // Only FADEIN and FADEOUT are registered here, with enter and update handlers and no
            // exit handler.
            stateMachine = new StateMachine<StateEnum>(this);
            stateMachine.Add(StateEnum.FADEIN, OnEnter_FadeIn, Update_FadeIn, null);
            stateMachine.Add(StateEnum.FADEOUT, OnEnter_FadeOut, Update_FadeOut, null);
            stateMachine.SetEnableTransiteToSameState(true);
            nextScene_ = SceneTypeEnum.SCENE_INVALID;
            is_battle_active_ = false;
            stageRoot_ = null;
        }


        void Update()
        {
            stateMachine.Update();
        }

        void OnEnter_BattleIn()
        {
            battle_in_time_ = 0;
        }
        /// <summary>
        /// Unscaled time keeps counting even while timeScale is 0. Once more than 1.5 seconds have
        /// passed (about 90 frames at 60 fps), a white fade is requested and the state moves to
        /// FADEIN.
        /// </summary>
        void Update_BattleIn()
        {
            battle_in_time_ += Time.unscaledDeltaTime;

            if (battle_in_time_ > 1.5f)
            {
                SingletonMonoBehaviour<FadeManager>.instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_WHITE, 0.2f);
                stateMachine.SetNextState(StateEnum.FADEIN);
            }
        }


        /// <summary>
        /// For a novel target, game time freezes during the fade. Update_FadeIn restores it to 1
        /// after loading NovelScene.
        /// </summary>
        IEnumerator OnEnter_FadeIn()
        {
            switch (nextScene_)
            {
                case SceneTypeEnum.BATTLE_SCENE:
                    break;
                case SceneTypeEnum.NOVEL_SCENE:
                    Time.timeScale = 0.0f;
                    break;
            }
            yield return null;
        }
        void Update_FadeIn()
        {
            // フェードインが終了したら
            if (!SingletonMonoBehaviour<FadeManager>.instance.isChanging())
            {
                stateMachine.SetNextState(StateEnum.FADEOUT);
                switch (nextScene_)
                {
                    case SceneTypeEnum.BATTLE_SCENE:
                        Time.timeScale = 1.0f;
                        break;
                    case SceneTypeEnum.BACK_FROM_BATTLE:
                        SceneManager.LoadScene("TitleMenuScene");
                        break;
                    case SceneTypeEnum.NOVEL_SCENE:
                        SceneManager.LoadScene("NovelScene");
                        SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.5f);
                        Time.timeScale = 1.0f;
                        break;
                    case SceneTypeEnum.TITLE_SCENE:
                        Application.LoadLevel("TitleScene");
                        break;
                    default:
                        break;
                }
                // Resetting the target means that a later FADEIN entered without a new request
                // loads nothing.
                nextScene_ = SceneTypeEnum.SCENE_INVALID;
            }
        }

        IEnumerator OnEnter_FadeOut()
        {
            SingletonMonoBehaviour<FadeManager>.instance.RequestFadeOut(0.5f);
            yield return null;
        }
        /// <summary>
        /// FADEOUT is the resting state, so it has nothing to poll.
        /// </summary>
        void Update_FadeOut()
        {
        }



        /// <summary>
        /// ノベルシーンへの遷移リクエスト
        /// </summary>
        /// <param name="script_name"> 遷移先のシーン名 </param>
        /// <param name="savedata_index"> ビジュアルモードの時は -1 </param>
        public void RequestNovelScene(string script_name, int savedata_index = -1, string jump_target = "", bool is_back_load = false)
        {
            // The four values are copied into the shared init data before the transition begins.
            // The ShortStories call, for example, stores "title", "", -1 and false.
            novelscene_init_data_.script_name = script_name;
            novelscene_init_data_.jump_target = jump_target;
            novelscene_init_data_.savedata_index = savedata_index;
            novelscene_init_data_.is_back_load = is_back_load;

            nextScene_ = SceneTypeEnum.NOVEL_SCENE;

            // フェイドイン状態であるか
            if (!SingletonMonoBehaviour<FadeManager>.Instance.IsFadeInState())
            {
                SingletonMonoBehaviour<FadeManager>.instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
            }

            // 次のステートに遷移
            stateMachine.SetNextState(StateEnum.FADEIN);
        }

        /// <summary>
        /// シーン変移処理中であるか
        /// </summary>
        public bool IsChanging()
        {
            // This is true while in FADEIN and false once a transition has reached FADEOUT.
            return !(stateMachine.GetCurrentState() == StateEnum.FADEOUT);
        }


        /// <summary>
        /// バトルシーンからタイトルシーンへの遷移要求
        /// </summary>
        public void RequestBackFromBattleScene()
        {
            // Unlike RequestNovelScene, this always requests a new black fade, whatever the
            // current fade state.
            nextScene_ = SceneTypeEnum.BACK_FROM_BATTLE;

            // フェードインして、ロード遷移
            SingletonMonoBehaviour<FadeManager>.instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);

            // 次のステートに遷移
            stateMachine.SetNextState(StateEnum.FADEIN);
        }

        /// <summary>
        /// バトルシーンを遷移済みであるか
        /// </summary>
        /// <returns></returns>
        public bool IsBattleSceneActive()
        {
            // This returns the flag that Start resets to false.
            return is_battle_active_;
        }
    }
}
