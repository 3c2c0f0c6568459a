/*
 * Four title menus built on ButtonGroup. Each reads saved novel flags from UserData to pick music
 * and menu state, fades the screen in, and dispatches clicks by the clicked GameObject's name.
 * Scenario clicks either request a novel scene from TransitionManager or return to
 * "TitleMenuScene" after a black fade that waits on FadeManager.isChanging. TitleMenuAnother and
 * TitleMenuHonpen unlock a menu button after a clear. On the first visit after unlocking, they set
 * a one-time flag, save it, and replay the unlock under a cross fade. TitleMenuQuiz runs a dialog
 * quiz, and on success it sets several flags and saves before going back to the title.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using MyApplication.Event;

namespace MyApplication {
  public class TitleMenuAnother : ButtonGroup
  {
    /// <summary>
    /// True when the FD, Assento and Happy scenario flags are all set, or when the bonus scenario
    /// flag alone is set. For example, FD and Assento set without Happy or bonus gives false. This
    /// gates the Fragment button.
    /// </summary>
    private bool is_open_fragment;
    /// <summary>
    /// True only on the first Start after the Fragment button became available, because Start
    /// records sf.fragment_opened in that same call. It drives the delayed unlock animation.
    /// </summary>
    private bool is_open_fragment_now;
    /// <summary>
    /// Mirrors the bonus scenario flag. It picks the arranged BGM, swaps the background, and keeps
    /// the BGM running when Fragment is clicked.
    /// </summary>
    private bool is_cleared_fragment;
    /// <summary>
    /// Filled by name lookups in Start. SetButtonPosition reads Fragment_obj, so those lookups must
    /// happen before it is called.
    /// </summary>
    private GameObject main;
    private GameObject Assent_obj;
    private GameObject AfterHappyEnd_obj;
    private GameObject Fragment_obj;
    private GameObject ToTitle_obj;

    public override void Start()
    {
      base.Start();

      Init(true);
      Activate(true);

      main = GameObject.Find("Main");
      Assent_obj = GameObject.Find("Assent");
      AfterHappyEnd_obj = GameObject.Find("AfterHappyEnd");
      Fragment_obj = GameObject.Find("Fragment");
      ToTitle_obj = GameObject.Find("ToTitle");


      // The second argument of GetNovelFlag is true for these scenario flags but false for the
      // one-time sf.fragment_opened flag below.
      is_open_fragment = 
          (SingletonMonoBehaviour<UserData>.Instance.GetNovelFlag("sf.scenarioFD", true)
          && SingletonMonoBehaviour<UserData>.Instance.GetNovelFlag("sf.scenarioAssento", true)
          && SingletonMonoBehaviour<UserData>.Instance.GetNovelFlag("sf.scenarioHappy", true))
          || SingletonMonoBehaviour<UserData>.Instance.GetNovelFlag("sf.scenariobonus", true);

      is_cleared_fragment = SingletonMonoBehaviour<UserData>.Instance.GetNovelFlag("sf.scenariobonus", true);
      is_open_fragment_now = is_open_fragment && (!SingletonMonoBehaviour<UserData>.Instance.GetNovelFlag("sf.fragment_opened", false));

      // The reveal flag is written and saved immediately, so the unlock animation plays on this
      // visit only, even if the player leaves before it finishes.
      if(is_open_fragment_now)
      {
        SingletonMonoBehaviour<UserData>.Instance.SetNovelFlag("sf.fragment_opened", 1);
        SingletonMonoBehaviour<UserData>.Instance.SaveSystemData();
      }

      SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.5f);

      if(is_cleared_fragment)
      {
        SoundManager.Instance.PlayBGM(Label.BGM.FD_ARRANGE_0808, SoundManager.BGM_LAYER.FIELD_DEFAULT);
      }
      else
      {
        SoundManager.Instance.PlayBGM(Label.BGM.FD_0530, SoundManager.BGM_LAYER.FIELD_DEFAULT);
      }

      //クリアしたら背景の画像がかわる
      SwapImage(is_cleared_fragment);
      SetButtonPosition(is_open_fragment);

      // This second call decides the final look. On the reveal visit it leaves Fragment locked
      // until OpenPrologueCoroutine unlocks it; on other visits it matches is_open_fragment.
      SetButtonPosition(is_open_fragment && !is_open_fragment_now);

      if(is_open_fragment_now)
      {
        StartMenuCoroutine(OpenPrologueCoroutine());
      }
    }

    /// <summary>
    /// When cleared, the scene's background is replaced with the first sprite in the SpriteHolder
    /// on MainBGImage. Otherwise the authored sprite stays.
    /// </summary>
    private void SwapImage(bool is_cleared)
    {
      if(is_cleared)
      {
        GameObject.Find("MainBGImage").GetComponent<Image>().sprite = GameObject.Find("MainBGImage").GetComponent<SpriteHolder>().sprite_list[0];
      }
    }

    /// <summary>
    /// Sets only the captions, colour and selectability of the Fragment button's two labels. Locked
    /// shows the hidden caption in 0.5 grey and marks the button unselectable. Unlocked shows the
    /// normal caption in a lighter grey of about 0.81 and makes it selectable again.
    /// </summary>
    private void SetButtonPosition(bool is_open_fragment)
    {
      if(!is_open_fragment)
      {
        Transform Text = Fragment_obj.transform.Find("Text");
        Text.GetComponent<TextMeshProUGUI>().text = SystemMessageDataManager.GetMessage(Label.SystemMessage.REQ_TITLE_FRAGMENT_HIDDEN);
        // message_id is updated together with the text, so a later SystemMessageSetter.Replace on
        // these labels writes the same caption instead of the one set in the scene.
        Text.GetComponent<SystemMessageSetter>().message_id = Label.SystemMessage.REQ_TITLE_FRAGMENT_HIDDEN;

        Transform Text2 = Fragment_obj.transform.Find("Text2");
        Text2.GetComponent<TextMeshProUGUI>().text = SystemMessageDataManager.GetMessage(Label.SystemMessage.REQ_TITLE_FRAGMENT_HIDDEN);
        Text2.GetComponent<SystemMessageSetter>().message_id = Label.SystemMessage.REQ_TITLE_FRAGMENT_HIDDEN;

        Fragment_obj.GetComponent<MyButton>().SetUnselectableFlag(true);
        Text.GetComponent<TextMeshProUGUI>().color = new Color(0.5f, 0.5f, 0.5f);
        Text2.GetComponent<TextMeshProUGUI>().color = new Color(0.5f, 0.5f, 0.5f);
      }
      else
      {
        Transform Text = Fragment_obj.transform.Find("Text");
        Text.GetComponent<SystemMessageSetter>().message_id = Label.SystemMessage.REQ_TITLE_FRAGMENT;
        Text.GetComponent<TextMeshProUGUI>().text = SystemMessageDataManager.GetMessage(Label.SystemMessage.REQ_TITLE_FRAGMENT);

        Transform Text2 = Fragment_obj.transform.Find("Text2");
        Text2.GetComponent<TextMeshProUGUI>().text = SystemMessageDataManager.GetMessage(Label.SystemMessage.REQ_TITLE_FRAGMENT);
        Text2.GetComponent<SystemMessageSetter>().message_id = Label.SystemMessage.REQ_TITLE_FRAGMENT;

        Fragment_obj.GetComponent<MyButton>().SetUnselectableFlag(false);
        Text.GetComponent<TextMeshProUGUI>().color = new Color(0.80784313725f, 0.80784313725f, 0.80784313725f);
        Text2.GetComponent<TextMeshProUGUI>().color = new Color(0.80784313725f, 0.80784313725f, 0.80784313725f);
      }
    }

    /// <summary>
    /// Several ifs are checked in sequence, not as else-if. Each scenario button sets the 800x600
    /// "scenarioFD/" novel parameters before requesting its scene, then stops the field BGM and
    /// plays the click sound.
    /// </summary>
    public override void OnClick(SelectableInterface button)
    {
      GameObject obj = button.GetObject();

      if(obj.name == "Main")
      {
        NovelUtil.set_param(800f, 600f, "scenarioFD/");
        SingletonMonoBehaviour<TransitionManager>.Instance.RequestNovelScene(defs.START_SCENARIO_FD, -1, defs.START_TAG_FD);
        SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
        SoundManager.Instance.PlaySE(Label.SE.CLICK);
      }

      if(obj.name == "Assent")
      {
        NovelUtil.set_param(800f, 600f, "scenarioFD/");
        SingletonMonoBehaviour<TransitionManager>.Instance.RequestNovelScene("scenarioAssento", -1, string.Empty);
        SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
        SoundManager.Instance.PlaySE(Label.SE.CLICK);
      }

      if(obj.name == "AfterHappyEnd")
      {
        NovelUtil.set_param(800f, 600f, "scenarioFD/");
        SingletonMonoBehaviour<TransitionManager>.Instance.RequestNovelScene("scenarioHappy", -1, string.Empty);
        SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
        SoundManager.Instance.PlaySE(Label.SE.CLICK);
      }

      if(obj.name == "Fragment")
      {
        // Uses is_open_fragment rather than the displayed state. During the reveal visit this
        // check already passes before OpenPrologueCoroutine restyles the button.
        if(!is_open_fragment) return;

        NovelUtil.set_param(800f, 600f, "scenarioFD/");
        SingletonMonoBehaviour<TransitionManager>.Instance.RequestNovelScene("scenariobonus", -1, string.Empty);
        // After the bonus is cleared the arranged BGM is left playing while the bonus scene is
        // requested; before that it is stopped like the other buttons.
        if(!is_cleared_fragment) SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
        SoundManager.Instance.PlaySE(Label.SE.CLICK);
      }

      if(obj.name == "ToTitle")
      {
        // The fade coroutine is started first and runs over later frames, so the BGM stop and
        // click sound below happen at the start of the fade.
        StartMenuCoroutine(ToOtherScene("TitleMenuScene"));

        SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
        SoundManager.Instance.PlaySE(Label.SE.CLICK);
      }
    }

    /// <summary>
    /// Requests a 0.5 second black fade and polls FadeManager every frame until it stops changing.
    /// Only then does it load the named scene, so the switch happens behind a fully dark screen.
    /// </summary>
    private IEnumerator ToOtherScene(string scene_name)
    {
      SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
      while(SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
      {
        yield return null;
      }

      SceneManager.LoadScene(scene_name);
      yield return null;
    }

    /// <summary>
    /// Reveal sequence. It waits 2 seconds, requests a 0.5 second cross fade, and waits one frame.
    /// Then it applies the unlocked Fragment look, starts a 2 second fade out, and waits until
    /// FadeManager reports it is no longer changing.
    /// </summary>
    private IEnumerator OpenPrologueCoroutine()
    {
      yield return new WaitForSeconds(2f);

      GameObject ending_list = GameObject.Find("EndingListUI");

      SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_CROSS, 0.5f);
      yield return null;

      SetButtonPosition(true);

      SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(2f);
      while(SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
      {
        yield return null;
      }

      yield return null;
    }
  }

  public class TitleMenuAppend : ButtonGroup
  {
    /// <summary>
    /// Read from sf.appendEND in Start. It controls only the background swap and whether system
    /// data is saved on entry.
    /// </summary>
    bool is_cleared = false;

    public override void Start()
    {
      base.Start();

      Init(true);
      Activate(true);
      SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.5f);

      is_cleared = SingletonMonoBehaviour<UserData>.Instance.GetNovelFlag("sf.appendEND", true);
      // Both branches start the same M_1 track; the cleared branch additionally saves system data.
      if(is_cleared)
      {
        SingletonMonoBehaviour<UserData>.Instance.SaveSystemData();
        SoundManager.Instance.PlayBGM(Label.BGM.M_1, SoundManager.BGM_LAYER.FIELD_DEFAULT);
      }
      else
      {
        SoundManager.Instance.PlayBGM(Label.BGM.M_1, SoundManager.BGM_LAYER.FIELD_DEFAULT);
      }

      //クリアしたら背景の画像がかわる
      SwapImage(is_cleared);
    }

    /// <summary>
    /// Same rule as the other menus: a cleared state swaps MainBGImage to sprite_list[0] of its
    /// SpriteHolder.
    /// </summary>
    private void SwapImage(bool is_cleared)
    {
      if(is_cleared)
      {
        GameObject.Find("MainBGImage").GetComponent<Image>().sprite = GameObject.Find("MainBGImage").GetComponent<SpriteHolder>().sprite_list[0];
      }
    }

    public override void OnClick(SelectableInterface button)
    {
      GameObject obj = button.GetObject();

      if(obj.name == "Main")
      {
        // Append scenarios use 960x544 and the "scenario_append/" prefix, unlike the 800x600
        // settings used by the other menus in this file.
        NovelUtil.set_param(960f, 544f, "scenario_append/");
        SingletonMonoBehaviour<TransitionManager>.Instance.RequestNovelScene("append_00", -1, string.Empty);
        SingletonMonoBehaviour<TransitionManager>.Instance.RequestNovelScene(defs.START_SCENARIO_APPEND, -1, defs.START_TAG_APPEND);
        // Unlike the other menus, StopBGM here is passed an extra 1f argument.
        SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT,1f);
        SoundManager.Instance.PlaySE(Label.SE.CLICK);
      }

      if(obj.name == "ToTitle")
      {
        StartMenuCoroutine(ToOtherScene("TitleMenuScene"));

        SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT,1f);
        SoundManager.Instance.PlaySE(Label.SE.CLICK);
      }
    }

    /// <summary>
    /// Same black-fade-then-load sequence as in TitleMenuAnother: 0.5 second fade, polled each
    /// frame, then LoadScene.
    /// </summary>
    private IEnumerator ToOtherScene(string scene_name)
    {
      SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
      while(SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
      {
        yield return null;
      }

      SceneManager.LoadScene(scene_name);
      yield return null;
    }
  }

  public class TitleMenuHonpen : ButtonGroup
  {
    /// <summary>
    /// Button objects found by name in Start. SetButtonPosition positions all four, so every one
    /// must exist in the scene.
    /// </summary>
    private GameObject main;
    private GameObject prologue;
    private GameObject totitle;
    private GameObject endinglist;

    /// <summary>
    /// Mirrors sf.fataend. It selects the BGM and background and gates the Prologue button.
    /// </summary>
    bool is_cleared = false;
    /// <summary>
    /// True only on the first Start after sf.fataend was set. In that case Start writes
    /// sf.fataend_title_enter, so later visits see false.
    /// </summary>
    bool is_cleared_now = false;

    public override void Start()
    {
      base.Start();

      is_cleared = SingletonMonoBehaviour<UserData>.Instance.GetNovelFlag("sf.fataend", true);

      // Example: sf.fataend set and sf.fataend_title_enter unset gives true; once the enter flag
      // has been saved, it gives false.
      is_cleared_now = is_cleared && !SingletonMonoBehaviour<UserData>.Instance.GetNovelFlag("sf.fataend_title_enter", false);
      if(is_cleared_now)
      {
        SingletonMonoBehaviour<UserData>.Instance.SetNovelFlag("sf.fataend_title_enter", 1);
        SingletonMonoBehaviour<UserData>.Instance.SaveSystemData();
      }

      SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.5f);

      PlayBGM();

      //クリアしたら背景の画像がかわる
      if(is_cleared)
      {
        GameObject.Find("MainBGImage").GetComponent<Image>().sprite = GameObject.Find("MainBGImage").GetComponent<SpriteHolder>().sprite_list[0];
      }

      main = GameObject.Find("Main");
      // Prologue is looked up only if no reference is already held, so one assigned earlier is
      // kept.
      if(!prologue) prologue = GameObject.Find("Prologue");
      totitle = GameObject.Find("ToTitle");
      endinglist = GameObject.Find("EndingList");

      GameObject.Find("ButtonCaption").GetComponent<ButtonCaptionUI>().Clear();

      // Fills labels EndingText1 to EndingText8 from ending_list_data, using index i-1 for the
      // 1-based label. For example, i=3 checks sf.badend3 and shows "3. " followed by the
      // ENDING_03 message, or "3. ????" if the flag is unset. The loop assumes the list has
      // exactly eight entries.
      for(int i = 1; i <= 8; ++i)
      {
        string text = i + ". ";
        if(SingletonMonoBehaviour<UserData>.Instance.GetNovelFlag(ending_list_data[i-1].flag, true))
        {
          text += SystemMessageDataManager.GetMessage(ending_list_data[i-1].mes);
        }
        else
        {
          text += "????";
        }

        (GameObject.Find("EndingText" + i).GetComponent<TextMeshProUGUI>()).SetText(text);
        GameObject.Find("EndingText" + i).GetComponent<TextMeshProUGUI>().color = new Color32(182, 171, 159, 255);
      }

      // On the reveal visit Prologue stays locked here; OpenPrologueCoroutine unlocks it after its
      // delay.
      SetButtonPosition(is_cleared && !is_cleared_now);

      // In this menu Init and Activate run after the layout and prologue state are set, unlike the
      // other menus, which call them first.
      Init(true);
      Activate(true);

      if(is_cleared_now)
      {

        StartMenuCoroutine(OpenPrologueCoroutine());
      }
    }

    /// <summary>
    /// Called at Start and again when the ending list closes, so the track always matches
    /// is_cleared.
    /// </summary>
    private void PlayBGM()
    {
      if(!is_cleared)
      {
        SoundManager.Instance.PlayBGM(Label.BGM.女中のテーマピアノソロ, SoundManager.BGM_LAYER.FIELD_DEFAULT);
      }
      else
      {
        SoundManager.Instance.PlayBGM(Label.BGM.GISELLE, SoundManager.BGM_LAYER.FIELD_DEFAULT);
      }
    }

    /// <summary>
    /// Stacks the four buttons downward, 83 units apart, from y=-134: Main at -134, Prologue at
    /// -217, EndingList at -300 and ToTitle at -383. It then styles Prologue as locked or unlocked
    /// the same way the Fragment button is styled.
    /// </summary>
    private void SetButtonPosition(bool is_enable_prologue)
    {
      float main_base_y = -134;
      float side_button_div_y = 83;
      float button_base = main_base_y;
      main.GetComponent<RectTransform>().SetLocalPositionY(button_base);
      prologue.GetComponent<RectTransform>().SetLocalPositionY(button_base - side_button_div_y);
      endinglist.GetComponent<RectTransform>().SetLocalPositionY(button_base - side_button_div_y*2);
      totitle.GetComponent<RectTransform>().SetLocalPositionY(button_base - side_button_div_y*3);

      if(!is_enable_prologue)
      {
        // The button is reset to its normal state before it is marked unselectable and its
        // captions are greyed.
        prologue.GetComponent<MyButton>().SetNormalstate();
        Transform Text = prologue.transform.Find("Text");
        Text.GetComponent<TextMeshProUGUI>().text = SystemMessageDataManager.GetMessage(Label.SystemMessage.FATA_TITLE_PROLOGUE_HIDDEN);
        Text.GetComponent<SystemMessageSetter>().message_id = Label.SystemMessage.FATA_TITLE_PROLOGUE_HIDDEN;

        Transform Text2 = prologue.transform.Find("Text2");
        Text2.GetComponent<TextMeshProUGUI>().text = SystemMessageDataManager.GetMessage(Label.SystemMessage.FATA_TITLE_PROLOGUE_HIDDEN);
        Text2.GetComponent<SystemMessageSetter>().message_id = Label.SystemMessage.FATA_TITLE_PROLOGUE_HIDDEN;

        prologue.GetComponent<MyButton>().SetUnselectableFlag(true);
        Text.GetComponent<TextMeshProUGUI>().color = new Color(0.5f, 0.5f, 0.5f);
        Text2.GetComponent<TextMeshProUGUI>().color = new Color(0.5f, 0.5f, 0.5f);
      }
      else
      {
        Transform Text = prologue.transform.Find("Text");
        // message_id is set together with the text so a later Replace keeps the unlocked caption.
        Text.GetComponent<SystemMessageSetter>().message_id = Label.SystemMessage.FATA_TITLE_PROLOGUE;
        Text.GetComponent<TextMeshProUGUI>().text = SystemMessageDataManager.GetMessage(Label.SystemMessage.FATA_TITLE_PROLOGUE);

        Transform Text2 = prologue.transform.Find("Text2");
        Text2.GetComponent<TextMeshProUGUI>().text = SystemMessageDataManager.GetMessage(Label.SystemMessage.FATA_TITLE_PROLOGUE);
        Text2.GetComponent<SystemMessageSetter>().message_id = Label.SystemMessage.FATA_TITLE_PROLOGUE;

        prologue.GetComponent<MyButton>().SetUnselectableFlag(false);
        Text.GetComponent<TextMeshProUGUI>().color = new Color(0.80784313725f, 0.80784313725f, 0.80784313725f);
        Text2.GetComponent<TextMeshProUGUI>().color = new Color(0.80784313725f, 0.80784313725f, 0.80784313725f);
      }
    }

    public override void OnClick(SelectableInterface button)
    {
      GameObject obj = button.GetObject();

      if(obj.name == "Main")
      {
        NovelUtil.set_param(800f, 600f, "scenario/");
        SingletonMonoBehaviour<TransitionManager>.Instance.RequestNovelScene(defs.START_SCENARIO_MAIN, -1, defs.START_TAG_MAIN);
        SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
        SoundManager.Instance.PlaySE(Label.SE.CLICK);
      }

      // Requires is_cleared as well as the name. On the reveal visit is_cleared is already true,
      // so a click works before the button is restyled.
      if(obj.name == "Prologue" && is_cleared)
      {
        NovelUtil.set_param(800f, 600f, "scenario/");
        SingletonMonoBehaviour<TransitionManager>.Instance.RequestNovelScene("prologue", -1, string.Empty);
        SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
        SoundManager.Instance.PlaySE(Label.SE.CLICK);
      }

      if(obj.name == "ToTitle")
      {
        StartMenuCoroutine(ToOtherScene("TitleMenuScene"));

        SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
        SoundManager.Instance.PlaySE(Label.SE.CLICK);
      }

      if(obj.name == "EndingList")
      {
        StartMenuCoroutine(EndingListCoroutine());

        SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
        SoundManager.Instance.PlaySE(Label.SE.CLICK);
      }
    }

    private IEnumerator ToOtherScene(string scene_name)
    {
      SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
      while(SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
      {
        yield return null;
      }

      SceneManager.LoadScene(scene_name);
      yield return null;
    }

    /// <summary>
    /// Hides EndingTexts, stops the BGM and tweens EndingListUI in, waiting until it stops moving
    /// before showing the texts. After a close input it tweens the list out, restarts the title BGM
    /// and waits for the tween to end.
    /// </summary>
    private IEnumerator EndingListCoroutine()
    {
      GameObject.Find("EndingTexts").GetComponent<TweenDispControl>().hide();
  	  GameObject.Find("EndingTexts").GetComponent<TweenDispControl>().change_immediate();

      SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
      GameObject ending_list = GameObject.Find("EndingListUI");

      ending_list.GetComponent<TweenDispControl>().disp();
      while(ending_list.GetComponent<TweenDispControl>().is_moving())
      {
    		yield return null;
      }

      GameObject.Find("EndingTexts").GetComponent<TweenDispControl>().disp();
      // Polled once per frame; the Cancel button or either mouse button closes the list.
      while(!MyInput.GetButtonDown(MyInput.Label.Cancel) && !Input.GetMouseButtonDown(0) && !Input.GetMouseButtonDown(1))
      {
    	    yield return null;
      }

  	  ending_list.GetComponent<TweenDispControl>().hide();
      // BGM restarts while the list is still tweening out, not after it has finished.
      PlayBGM();

      while(ending_list.GetComponent<TweenDispControl>().is_moving())
      {
    		yield return null;
      }

      yield return null;
    }

    /// <summary>
    /// Same reveal timing as in TitleMenuAnother: 2 second wait, 0.5 second cross fade, one frame,
    /// unlocked Prologue look, then a 2 second fade out awaited to completion.
    /// </summary>
    private IEnumerator OpenPrologueCoroutine()
    {
      yield return new WaitForSeconds(2f);

      GameObject ending_list = GameObject.Find("EndingListUI");

      SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_CROSS, 0.5f);
      yield return null;

      SetButtonPosition(true);

      SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(2f);
      while(SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
      {
        yield return null;
      }

      yield return null;
    }

    /// <summary>
    /// Order matters because entry n-1 fills EndingText n in Start. The eighth entry uses
    /// sf.fataend, the same flag that sets is_cleared.
    /// </summary>
    private static readonly List<EndingListData> ending_list_data = new List<EndingListData>()
    {
      new EndingListData(Label.SystemMessage.ENDING_01, "sf.badend1"),
      new EndingListData(Label.SystemMessage.ENDING_02, "sf.badend2"),
      new EndingListData(Label.SystemMessage.ENDING_03, "sf.badend3"),
      new EndingListData(Label.SystemMessage.ENDING_04, "sf.badend4"),
      new EndingListData(Label.SystemMessage.ENDING_05, "sf.badend5"),
      new EndingListData(Label.SystemMessage.ENDING_06, "sf.badend6"),
      new EndingListData(Label.SystemMessage.ENDING_07, "sf.badend7"),
      new EndingListData(Label.SystemMessage.ENDING_08, "sf.fataend"),
    };

    /// <summary>
    /// Pairs the message shown for an ending with the novel flag that marks it as reached.
    /// </summary>
    class EndingListData
    {
      public Label.SystemMessage mes;
      public string flag;
      public EndingListData(Label.SystemMessage mes, string flag)
      {
        this.mes = mes;
        this.flag = flag;
      }
    }
  }

  public class TitleMenuQuiz : ButtonGroup
  {
    /// <summary>
    /// Runs only the quiz sequence; this menu does not dispatch button clicks.
    /// </summary>
    public override void Start()
    {
      base.Start();

      Init(true);
      Activate(true);


      SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.5f);

      SoundManager.Instance.PlayBGM(Label.BGM.M_6, SoundManager.BGM_LAYER.FIELD_DEFAULT);

      StartMenuCoroutine(QuizCoroutine());
    }

    /// <summary>
    /// Asks whether to start, then poses three two-choice questions. Each wrong answer shows
    /// QUIZ_ERROR and runs ToOtherScene back to the title. Nested IEnumerators are yielded
    /// directly, so each dialog finishes before the next step.
    /// </summary>
    private IEnumerator QuizCoroutine()
    {
      yield return new WaitForSeconds(1f);
      yield return CommonDialog.StartYesNoDialog(SystemMessageDataManager.GetMessage(Label.SystemMessage.QUIZ_START));

      if(!CommonDialog.GetIsYes())
      {
        yield return ToOtherScene("TitleMenuScene");
      }

      yield return CommonDialog.StartQuestionDialog(SystemMessageDataManager.GetMessage(Label.SystemMessage.QUIZ__1), SystemMessageDataManager.GetMessage(Label.SystemMessage.QUIZ__1_RED),SystemMessageDataManager.GetMessage(Label.SystemMessage.QUIZ__1_WHITE));
      // For question 1 the left choice, QUIZ__1_RED, counts as correct.
      if(!CommonDialog.GetIsLeft())
      {
        yield return CommonDialog.StartMessageDialog(SystemMessageDataManager.GetMessage(Label.SystemMessage.QUIZ_ERROR),0);
        yield return ToOtherScene("TitleMenuScene");
      }

      yield return CommonDialog.StartQuestionDialog(SystemMessageDataManager.GetMessage(Label.SystemMessage.QUIZ__2), SystemMessageDataManager.GetMessage(Label.SystemMessage.QUIZ__2_FOUR),SystemMessageDataManager.GetMessage(Label.SystemMessage.QUIZ__2_THREE));
      // Question 2 is reversed: choosing the left option, QUIZ__2_FOUR, is the wrong answer.
      if(CommonDialog.GetIsLeft())
      {
        yield return CommonDialog.StartMessageDialog(SystemMessageDataManager.GetMessage(Label.SystemMessage.QUIZ_ERROR),0);
        yield return ToOtherScene("TitleMenuScene");
      }

      yield return CommonDialog.StartQuestionDialog(SystemMessageDataManager.GetMessage(Label.SystemMessage.QUIZ__3), SystemMessageDataManager.GetMessage(Label.SystemMessage.QUIZ__3_SAINT),SystemMessageDataManager.GetMessage(Label.SystemMessage.QUIZ__3_WITCH));
      // For question 3 the left choice, QUIZ__3_SAINT, counts as correct.
      if(!CommonDialog.GetIsLeft())
      {
        yield return CommonDialog.StartMessageDialog(SystemMessageDataManager.GetMessage(Label.SystemMessage.QUIZ_ERROR),0);
        yield return ToOtherScene("TitleMenuScene");
      }

      yield return CommonDialog.StartMessageDialog(SystemMessageDataManager.GetMessage(Label.SystemMessage.QUIZ_SUCCESS),0);

      // Success sets the flags that TitleMenuHonpen and TitleMenuAnother read, sf.fataend and
      // sf.scenarioFD, plus two more, before the single save below.
      SingletonMonoBehaviour<UserData>.Instance.SetNovelFlag("sf.fataend", 1);
      SingletonMonoBehaviour<UserData>.Instance.SetNovelFlag("sf.scenarioFD", 1);
      SingletonMonoBehaviour<UserData>.Instance.SetNovelFlag("sf.append", 1);
      SingletonMonoBehaviour<UserData>.Instance.SetNovelFlag("sf.mainprologue", 1);

      TrophyManager.allowTrophyAwarding = true;
      var save_request_handle = SingletonMonoBehaviour<UserData>.Instance.SaveSystemData();
  	  var common_dialog = GameObject.Find("CommonDialog").GetComponent<CommonDialog>();
      // Waits until the success dialog has finished and the save has either failed or finished. A
      // failed save does not stop the return to the title.
      while(!common_dialog.IsFinished || (!save_request_handle.is_failed && !save_request_handle.is_finished))
      {
        yield return null;
      }

      yield return ToOtherScene("TitleMenuScene");

      yield return null;
    }

    /// <summary>
    /// Black fade of 0.5 seconds, polled each frame until FadeManager stops changing, then the
    /// scene is loaded by name.
    /// </summary>
    private IEnumerator ToOtherScene(string scene_name)
    {
      SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
      while(SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
      {
        yield return null;
      }

      SceneManager.LoadScene(scene_name);
      yield return null;
    }
  }
}//namespace
