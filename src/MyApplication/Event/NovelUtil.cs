/*
 * Static helpers that a novel-scene script runner calls to drive the message window, to place,
 * recolour and remove still images on a fore and a back page, to save and restore those images,
 * and to start auto and quick saves. Screen geometry is held in static fields: scripts give
 * positions in a base resolution, and target_image_scale converts them to a 1920-wide canvas, so
 * set_param must run whenever the base resolution or the script root changes. Image helpers
 * address a child of the page object named prefix_layer, reached through NovelSceneRoot's
 * NovelPageManager; StillDispSub creates it, StillSetColor swaps its material, StillHideSub
 * destroys it. Serialize walks those children in sibling order and, on load, rebuilds them through
 * StillDispSub and then StillSetColor. Scene objects are looked up by name on every call, so each
 * helper needs MessageWindow or NovelSceneRoot present in the scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace MyApplication.Event
{
    class NovelUtil
    {
        /// <summary>
        /// Scenario variant that get_scenario_type derives from script_root_path; NUM is returned
        /// for any path it does not recognise.
        /// </summary>
        public enum ScenarioTypeID : int
        {
            HONPEN = 0,
            ANOTHER,
            REIN,
            SS,
            NUM
        }
        /// <summary>
        /// Script coordinates are given in this base resolution; set_param replaces it together
        /// with every derived field below.
        /// </summary>
        public static float base_resolution_x = 800;
        public static float base_resolution_y = 600;
        public static float resource_image_resolution_x = 3840;//元リソースの画像サイズに関しては3840に固定
        public static float aspect_16_9 = 1920f / 1080f;
        public static float target_image_resolution_x = 1920;
        /// <summary>
        /// 1920 divided by the 16:9 ratio, which comes to about 1080.
        /// </summary>
        public static float target_image_resolution_y = target_image_resolution_x / aspect_16_9;
        /// <summary>
        /// Factor from base to target coordinates: with the defaults 1920 / 800 = 2.4. StillDispSub
        /// and StillSetposition multiply offsets by it, and Serialize divides it back out.
        /// </summary>
        public static float target_image_scale = target_image_resolution_x / base_resolution_x;
        /// <summary>
        /// Sprite pixel sizes are multiplied by this value: 1920 / 3840 = 0.5, so a 3840-wide
        /// source image fills 1920 canvas units.
        /// </summary>
        public static float image_scale = (target_image_resolution_x / resource_image_resolution_x);
        //↑ ウインドウサイズ計算時にベース解像度にimage_scaleを乗じて解像度位置計算しているので実際の可変解像度を算出
        public static int resolution_x = (int)((base_resolution_x * target_image_scale) + 0.5f);
        /// <summary>
        /// Adding 0.5 before the int cast rounds to the nearest integer: 600 * 2.4 = 1440 gives
        /// 1440, and resolution_x above gives 800 * 2.4 = 1920.
        /// </summary>
        public static int resolution_y = (int)((base_resolution_y * target_image_scale) + 0.5f);
        /// <summary>
        /// Scenario root folder; get_scenario_type reads the variant from it, and
        /// SerializeGlobalField stores it together with the base size.
        /// </summary>
        public static string script_root_path = "scenario/";

        /// <summary>
        /// Index into shader_name_list; StillSetColor picks one value per image.
        /// </summary>
        private enum ShaderType : int
        {
            DEFAULT = 0,
            GAMMA,
            GRAY_GAMMA,
        }

        /// <summary>
        /// Material names by ShaderType; StillSetColor and Serialize compare an Image's
        /// material.name against these to tell which shader is in use.
        /// </summary>
        private static readonly Dictionary<int, string> shader_name_list = new Dictionary<int, string>
        {
            {0, ""},
            {1, "SpriteGamma"},
            {2, "SpriteGammaGrayScale"},
        };

        /// <summary>
        /// Subfolder for the script language, chosen from the LANG_EN flag each time it is called,
        /// so a language change applies to the next lookup.
        /// </summary>
        public static string get_language_path()
        {
            if (SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.LANG_EN))
            {
                return "ks_en/";
            }
            else
            {
                return "ks_jp/";
            }
        }

        /// <summary>
        /// Exact, case-sensitive string comparison; a root given without its trailing slash yields
        /// NUM.
        /// </summary>
        public static ScenarioTypeID get_scenario_type()
        {
            if (script_root_path == "scenario/")
            {
                return ScenarioTypeID.HONPEN;
            }
            else if (script_root_path == "scenarioFD/")
            {
                return ScenarioTypeID.ANOTHER;
            }
            else if (script_root_path == "scenario_append/")
            {
                return ScenarioTypeID.REIN;
            }
            else if (script_root_path == "scenario_ss/")
            {
                return ScenarioTypeID.SS;
            }
            return ScenarioTypeID.NUM;
        }
        /// <summary>
        /// Rebuilds every derived value from the new base size; image_scale does not depend on it
        /// and comes out 0.5 each time. With 1280 x 720: target_image_scale = 1.5 and the
        /// resolution becomes 1920 x 1080.
        /// </summary>
        public static void set_param(float base_res_x, float base_res_y, string root_path)
        {
            base_resolution_x = base_res_x;
            base_resolution_y = base_res_y;
            image_scale = (target_image_resolution_x / resource_image_resolution_x);
            target_image_scale = target_image_resolution_x / base_resolution_x;
            resolution_x = (int)((base_resolution_x * target_image_scale) + 0.5f);
            resolution_y = (int)((base_resolution_y * target_image_scale) + 0.5f);
            script_root_path = root_path;
        }

        /// <summary>
        /// Reads or writes the base size and root path in this fixed order; the derived scale and
        /// resolution fields are not stored, so on load set_param rebuilds them from the values
        /// just read.
        /// </summary>
        public static void SerializeGlobalField(BinarySerializer se)
        {
            se.Serialize(ref base_resolution_x);
            se.Serialize(ref base_resolution_y);
            se.Serialize(ref script_root_path);
            if (se.IsLoad == true)
            {
                set_param(base_resolution_x, base_resolution_y, script_root_path);
            }
        }

        /// <summary>
        /// True only for confirm input while the script is not paused, so a press made during an
        /// auto-button pause is ignored.
        /// </summary>
        public static bool GetEnterInput(EventScriptParser script)
        {
            if (script.GetEnterInput())
            {
                if (!script.PauseFlag)   //オートボタン押下でポーズ中はスキップしない(ポーズ中にメニュー押下でメニュー表示せず制御復帰してしまう問題)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Coroutine that checks once per frame whether the current page may advance. A trigger
        /// (confirm input, skip mode on read text or with the skip-regardless flag, chapter skip,
        /// or auto mode past AutoWaitTime) first finishes the text if it is still being typed; only
        /// a trigger that arrives while the text is complete ends the wait. So one press mid-typing
        /// completes the text and a second press advances.
        /// </summary>
        public static IEnumerator MessageWindowWaitEnd(EventScriptParser script)
        {
            float timer = 0.0f;
            CommonMesWin mes_win = GameObject.Find("MessageWindow").GetComponent<CommonMesWin>();
            // The summed delay is divided by 1000, so a sum of 1500 gives an AutoWaitTime of 1.5.
            script.AutoWaitTime = (SingletonMonoBehaviour<UserData>.Instance.TextPageDelay + UserData.MIN_PAGE_DELAY) / 1000f;
            while (true)
            {
                var is_skippable = SingletonMonoBehaviour<UserData>.Instance.IsAlreadyRead(script.CurrentTag) || SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.SKIP_DISPITE_READ_OR_NOT);
                if (GetEnterInput(script) == true || ((script.IsSkipMode && is_skippable) || script.chapter_skip_flag_ || (script.IsAutoMode && timer > script.AutoWaitTime)))
                {
                    if (mes_win.is_textput_end() == true)
                    {
                        break;
                    }
                    mes_win.textput_set_end();
                }
                // The auto timer advances only once the text is fully shown and no voice is
                // playing, so auto mode waits for the voice to end before counting.
                if ((mes_win.is_textput_end() == true) && (SoundManager.Instance.IsPlayingVoice() == false))
                {
                    timer += Time.deltaTime;
                }
                yield return null;
            }
            //前の文に戻るを実行したけども1文までしか戻れなかった場合、ここでリセットする
            SingletonMonoBehaviour<TransitionManager>.Instance.back_jump_saved_flag_ = false;
            yield break;
        }

        /// <summary>
        /// These wrappers find MessageWindow by name on each call and pass straight through to its
        /// CommonMesWin.
        /// </summary>
        public static void MessageWindowDisp(string str)
        {
            GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().disp(str);
        }

        /// <summary>
        /// Blanks the text only when the window is showing, so a hidden window stays hidden.
        /// </summary>
        public static void MessageWindowClear()
        {
            if (GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().is_disp() == true)
            {
                GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().disp(string.Empty);
            }
        }

        /// <summary>
        /// Hiding also blanks the speaker name, so it does not reappear with the window.
        /// </summary>
        public static void MessageWindowHide()
        {
            GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().hide();
            GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().disp_speaker(string.Empty);
        }

        public static void MessageWindowAdd(string str)
        {
            GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().add(str);
        }
        public static void MessageWindowSetSpeaker(string str)
        {
            GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().disp_speaker(str);
        }

        public static void MessageWindowSetSpeakerDelayed()
        {
            GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().clear_speaker_delay();
        }

        public static void MessageWindowAddDelay(float delay)
        {
            GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().add_delay(delay);
        }

        /// <summary>
        /// Script still commands use the ScriptImage prefix, giving the object name
        /// ScriptImage_&lt;layer&gt;; is_fgimg false routes the sprite load through the background
        /// bundles.
        /// </summary>
        public static void StillDisp(string storage, int layer, string page, Vector2 offset)
        {
            StillDispSub(storage, layer.ToString(), page, "ScriptImage", false, offset);
        }

        public static void StillHide(int layer, string page)
        {
            StillHideSub(layer.ToString(), page, "ScriptImage");
        }

        /// <summary>
        /// Any page value other than back selects the fore page; returns null when
        /// ScriptImage_&lt;layer&gt; is absent.
        /// </summary>
        public static GameObject GetStillObject(int layer, string page)
        {
            NovelPageManager page_manager = GameObject.Find("NovelSceneRoot").GetComponent<NovelPageManager>();
            GameObject page_object = null;
            if (page == "back")
            {
                page_object = page_manager.GetBackPage();
            }
            else
            {
                page_object = page_manager.GetForePage();
            }
            string objname = "ScriptImage_" + layer;
            Transform lt = page_object.transform.Find(objname);
            if (lt)
            {
                return lt.gameObject;
            }
            return null;
        }



        /// <summary>
        /// Saves or restores every child of one page. The count and each field pass through the
        /// serializer in the same order for save and load, so that order must not change; on load
        /// the count read from the stream drives the loop. Positions are stored divided by
        /// target_image_scale, in base coordinates, and multiplied by the current scale on restore:
        /// anchoredPosition.x 240 at scale 2.4 is stored as 100.
        /// </summary>
        public static void Serialize(BinarySerializer serializer, bool is_fore)
        {
            NovelPageManager pageManager = GameObject.Find("NovelSceneRoot").GetComponent<NovelPageManager>();
            GameObject pageObject = null;
            if (is_fore == true)
            {
                pageObject = pageManager.GetForePage();
            }
            else
            {
                pageObject = pageManager.GetBackPage();
            }

            int cnt = pageObject.transform.childCount;
            serializer.Serialize(ref cnt);
            for (int layer = 0; layer < cnt; layer++)
            {
                string storage = string.Empty;
                string serialized_prefix = string.Empty;
                string serialized_layer = string.Empty;
                bool serialized_is_fgimg = false;
                Vector2 serialized_anchorPos = Vector2.zero;
                Vector3 serialized_scale = Vector3.zero;

                //ガンマ値復元用追加
                Vector3 serialized_color = Vector3.one;
                // Defaults are white, unit gamma and no grayscale; they stay when the data
                // predates GAMEDATA_VER_DEV_04 or the image has no enabled GammaShader.
                Vector3 serialized_gamma = Vector3.one;
                bool serialized_is_grayscale = false;

                if (serializer.IsLoad == false)
                {
                    Transform t = pageObject.transform.GetChild(layer);
                    RectTransform tRectTransform = t.GetComponent<RectTransform>();
                    // The (Clone) suffix is removed so the stored name can be looked up as an
                    // asset again on load.
                    storage = t.GetComponent<Image>().sprite.name;
                    storage = storage.Replace("(Clone)", string.Empty);
                    // Child names have the form prefix_layer: ScriptImage_3 gives prefix
                    // ScriptImage and layer 3.
                    serialized_prefix = t.name.Split('_')[0];
                    serialized_layer = t.name.Split('_')[1];
                    // A name containing Chara marks a foreground image, which is loaded from the
                    // sprite atlas on restore.
                    serialized_is_fgimg = (t.name.IndexOf("Chara") == -1) ? false : true;
                    serialized_anchorPos.Set(tRectTransform.anchoredPosition.x / NovelUtil.target_image_scale, tRectTransform.anchoredPosition.y / NovelUtil.target_image_scale);

                    serialized_scale = t.transform.localScale;
                    serialized_color = new Vector3(t.GetComponent<Image>().color.r, t.GetComponent<Image>().color.g, t.GetComponent<Image>().color.b);
                    // Grayscale is recognised by material name alone.
                    if (t.GetComponent<Image>().material.name == shader_name_list[(int)ShaderType.GRAY_GAMMA])
                    {
                        serialized_is_grayscale = true;
                    }
                    if (t.GetComponent<GammaShader>() && t.GetComponent<GammaShader>().enabled)
                    {
                        serialized_gamma = t.GetComponent<GammaShader>().gamma;
                    }
                }

                // From here save and load share one path: on save the values gathered above are
                // written, on load they are replaced by the stored ones.
                serializer.Serialize(ref storage);
                serializer.Serialize(ref serialized_prefix);
                serializer.Serialize(ref serialized_layer);
                serializer.Serialize(ref serialized_is_fgimg);
                serializer.Serialize(ref serialized_anchorPos);
                serializer.Serialize(ref serialized_scale);
                // Colour fields exist only in data of version GAMEDATA_VER_DEV_04 or later; older
                // data keeps the defaults above.
                if (serializer.VersionCode >= EventScriptSaveData.GAMEDATA_VER_DEV_04)
                {
                    serializer.Serialize(ref serialized_color);
                    serializer.Serialize(ref serialized_gamma);
                    serializer.Serialize(ref serialized_is_grayscale);
                }
                if (serializer.IsLoad == true)
                {
                    // A negative x scale, left by a mirrored image, is turned back into fliplr.
                    NovelUtil.StillDispSub(storage, serialized_layer, is_fore ? "fore" : "back", serialized_prefix, serialized_is_fgimg, serialized_anchorPos, false, (serialized_scale.x < 0));
                    // Unit gamma is passed as null, so a layer saved with the default material
                    // keeps it.
                    NovelUtil.StillSetColor(serialized_layer, is_fore ? "fore" : "back", serialized_prefix, true, new Color(serialized_color.x, serialized_color.y, serialized_color.z), serialized_gamma != Vector3.one ? serialized_gamma : (Vector3?)null, serialized_is_grayscale);
                }
            }
        }
        /// <summary>
        /// Applies colour and shader to an existing prefix_layer object and does nothing when it is
        /// absent. Grayscale wins over gamma, a non-null gamma selects the gamma shader, and
        /// otherwise the default material is restored. The material is replaced only when its name
        /// differs from the chosen shader's name.
        /// </summary>
        internal static void StillSetColor(string layer, string page, string prefix_objname, bool is_fgimg, Color? color, Vector3? gamma, bool is_grayscale)
        {
            NovelPageManager pageManager = GameObject.Find("NovelSceneRoot").GetComponent<NovelPageManager>();
            GameObject pageObject = null;
            if (page == "back")
            {
                pageObject = pageManager.GetBackPage();
            }
            else
            {
                pageObject = pageManager.GetForePage();
            }
            string objname = prefix_objname + "_" + layer;
            Transform objTransform = pageObject.transform.Find(objname);
            GameObject charObject = null;
            if (objTransform == null)
            {
                return;
            }
            else
            {
                charObject = objTransform.gameObject;
                // A null colour keeps the Image's current colour.
                if (color != null)
                    charObject.GetComponent<Image>().color = (Color)color;

                ShaderType shader_type = ShaderType.DEFAULT;
                if (is_grayscale)
                {
                    shader_type = ShaderType.GRAY_GAMMA;
                }
                else if (gamma != null)
                {
                    shader_type = ShaderType.GAMMA;
                }
                if (charObject.GetComponent<Image>().material.name != shader_name_list[(int)shader_type])
                {
                    if (shader_type == ShaderType.DEFAULT)
                    {
                        // A null material returns the Image to Unity's default UI material; the
                        // GammaShader is disabled rather than removed, so it can be enabled again
                        // later.
                        charObject.GetComponent<Image>().material = null;
                        if (charObject.GetComponent<GammaShader>())
                        {
                            charObject.GetComponent<GammaShader>().enabled = false;
                        }
                    }
                    else
                    {

                        // The material from MaterialManager is copied with new Material, so gamma
                        // set on one image does not change any other image.
                        charObject.GetComponent<Image>().material = new Material(SingletonMonoBehaviour<UserData>.Instance.GetComponent<MaterialManager>().GetMaterial(shader_name_list[(int)shader_type]));
                        // A GammaShader left disabled by the default shader is enabled again and
                        // bound to the new material, and the copy it held before is released.
                        if (!charObject.GetComponent<GammaShader>())
                        {
                            charObject.AddComponent<GammaShader>();
                        }
                        else
                        {
                            UnityEngine.Object.Destroy(charObject.GetComponent<GammaShader>().mat);
                        }
                        charObject.GetComponent<GammaShader>().enabled = true;
                        charObject.GetComponent<GammaShader>().SetMaterial(charObject.GetComponent<Image>().material);
                    }
                }
                // Gamma is set on every call, also when the material is kept.
                if (shader_type != ShaderType.DEFAULT)
                {
                    if (gamma != null)
                    {
                        charObject.GetComponent<GammaShader>().gamma = (Vector3)gamma;
                    }
                    else
                    {
                        charObject.GetComponent<GammaShader>().gamma = Vector3.one;
                    }
                }
            }
        }
        /// <summary>
        /// Shows storage on the page as prefix_layer, creating the object with a RectTransform and
        /// an Image when it does not exist and reusing it otherwise. The sprite comes from asset
        /// bundles for backgrounds or from a sprite atlas for foreground images; if it cannot be
        /// found the method returns before touching the page.
        /// </summary>
        public static void StillDispSub(string storage, string layer, string page, string prefix_objname, bool is_fgimg, Vector2 offset, bool set_sort_upper = false, bool fliplr = false)
        {
            Sprite img;


            if (!is_fgimg)
            {
                string asset_bundle_name = "bgimage";
                // English first tries its own background bundle, then falls back to bgimage and
                // finally to image; a miss in all three returns silently.
                if (SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.LANG_EN))
                {
                    asset_bundle_name = "bgimage_en";
                }
                img = SingletonMonoBehaviour<MyAssetBundleManager>.Instance.GetSpriteData(asset_bundle_name, storage);
                if (!img)
                {
                    img = SingletonMonoBehaviour<MyAssetBundleManager>.Instance.GetSpriteData("bgimage", storage);
                }
                if (!img)
                {
                    img = SingletonMonoBehaviour<MyAssetBundleManager>.Instance.GetSpriteData("image", storage);
                }
                if (!img)
                {
                    return;
                }
            }
            else
            {
                // The atlas name is the part of storage before its first underscore, so chara_01
                // is looked up in atlas chara; storage must therefore contain an underscore.
                UnityEngine.U2D.SpriteAtlas atlas = (UnityEngine.U2D.SpriteAtlas)SingletonMonoBehaviour<MyAssetBundleManager>.Instance.GetData("fgimage_pack", storage.Substring(0, storage.IndexOf("_")));
                img = atlas.GetSprite(storage);
                if (!img)
                {
                    Debug.LogError("Image:" + storage + " is not found.");
                    return;
                }
            }
            NovelPageManager pageManager = GameObject.Find("NovelSceneRoot").GetComponent<NovelPageManager>();
            GameObject pageObject = null;
            if (page == "back")
            {
                pageObject = pageManager.GetBackPage();
            }
            else
            {
                pageObject = pageManager.GetForePage();
            }
            string objname = prefix_objname + "_" + layer;
            Transform objTransform = pageObject.transform.Find(objname);   //前ページでベースとなるオブジェクト取得
            GameObject charObject = null;
            if (objTransform == null)
            {
                // SetParent appends the new object as the page's last child.
                charObject = new GameObject(objname, typeof(RectTransform));
                charObject.transform.SetParent(pageObject.transform);
                charObject.AddComponent<Image>();
            }
            else
            {
                charObject = objTransform.gameObject;
                if (set_sort_upper)
                {
                    // Moving it to the last sibling index makes this image draw above its
                    // siblings.
                    charObject.transform.SetSiblingIndex(charObject.transform.parent.childCount);
                }
            }
            RectTransform charRectTransform = charObject.GetComponent<RectTransform>();
            // Size defaults to the sprite rect at image_scale: a 3840 x 2160 sprite becomes 1920 x
            // 1080.
            charRectTransform.sizeDelta = new Vector2(img.rect.width * image_scale, img.rect.height * image_scale);
            if (is_fgimg)
            {
                float scale_rate = get_scenario_type() == ScenarioTypeID.REIN ? 1f : 1f;
                // Foreground sizes come from FgImageData, replacing the sprite-rect size set
                // above.
                charRectTransform.sizeDelta = new Vector2(SingletonMonoBehaviour<FgImageDataManager>.Instance.GetFgImageData(storage).width * image_scale * scale_rate, SingletonMonoBehaviour<FgImageDataManager>.Instance.GetFgImageData(storage).height * image_scale * scale_rate);
            }
            else
            {
                // 背景は縦横異なる場合あり。アニメーションで映像一致しているため現行はこの幅しか認めない（増やす場合はFieldParam追加するなり設計考慮）
                float scale_rate = get_scenario_type() == ScenarioTypeID.REIN ? 1f : 1f;
                FgImageDataManager.ImageInfo infoBG = SingletonMonoBehaviour<FgImageDataManager>.Instance.GetBgImageData(storage);
                // A background without an entry keeps the sprite-rect size.
                if (infoBG != null)
                {
                    charRectTransform.sizeDelta = new Vector2(infoBG.width * image_scale * scale_rate, infoBG.height * image_scale * scale_rate);
                }
            }
            // Flipping sets the x scale to -1; Serialize reads that sign back.
            charRectTransform.localScale = new Vector3(fliplr ? -1 : 1, 1, 1);

            // Anchor and pivot are both set to top centre (0.5, 1), so anchoredPosition is the
            // offset of the image's top middle from the page's top middle.
            Vector2 anchorMin = charRectTransform.anchorMin;
            anchorMin.x = 0.5f;
            anchorMin.y = 1f;
            charRectTransform.anchorMin = anchorMin;

            Vector2 anchorMax = charRectTransform.anchorMax;
            anchorMax.x = 0.5f;
            anchorMax.y = 1f;
            charRectTransform.pivot = new Vector2(0.5f, 1f);
            charRectTransform.anchorMax = anchorMax;


            // Offset (100, -50) at scale 2.4 becomes (240, -120).
            charRectTransform.anchoredPosition = new Vector2(offset.x * target_image_scale, offset.y * target_image_scale);

            Image image = charObject.GetComponent<Image>();
            image.sprite = img;
        }

        /// <summary>
        /// 前ページおよび背景のみ
        /// </summary>
        public static bool StillIsDisp(string layer, string page, string prefix_objname, bool is_fgimg)
        {
            // True when the prefix_layer object exists on the chosen page, whether or not it holds
            // a sprite.
            NovelPageManager pageManager = GameObject.Find("NovelSceneRoot").GetComponent<NovelPageManager>();
            GameObject pageObject = null;
            if (page == "back")
            {
                pageObject = pageManager.GetBackPage();
            }
            else
            {
                pageObject = pageManager.GetForePage();
            }
            string objname = prefix_objname + "_" + layer;
            Transform objTransform = pageObject.transform.Find(objname);   //前ページでベースとなるオブジェクト取得
            if (objTransform == null)
            {
                // まだ画面に出ていない
                return false;
            }
            return true;
        }
        /// <summary>
        /// 前ページおよび背景のみ(キャラクター設定を使ってもキャラは居なくて背景のみ裏ページが走っているケース救済用)
        /// </summary>
        public static bool StillSetposition(string layer, string page, string prefix_objname, bool is_fgimg, Vector2 offset)
        {
            // Repositions an existing object only, using the same top-centre anchoring and offset
            // scaling as StillDispSub; returns false without creating anything when the object is
            // absent.
            NovelPageManager pageManager = GameObject.Find("NovelSceneRoot").GetComponent<NovelPageManager>();
            GameObject pageObject = null;
            if (page == "back")
            {
                pageObject = pageManager.GetBackPage();
            }
            else
            {
                pageObject = pageManager.GetForePage();
            }
            string objname = prefix_objname + "_" + layer;
            Transform objTransform = pageObject.transform.Find(objname);   //前ページでベースとなるオブジェクト取得
            GameObject charObject = null;
            if (objTransform == null)
            {
                return false;
            }
            else
            {
                charObject = objTransform.gameObject;
            }

            RectTransform charRectTransform = charObject.GetComponent<RectTransform>();
            Vector2 anchorMin = charRectTransform.anchorMin;
            anchorMin.x = 0.5f;
            anchorMin.y = 1f;
            charRectTransform.anchorMin = anchorMin;

            Vector2 anchorMax = charRectTransform.anchorMax;
            anchorMax.x = 0.5f;
            anchorMax.y = 1f;
            charRectTransform.pivot = new Vector2(0.5f, 1f);
            charRectTransform.anchorMax = anchorMax;
            charRectTransform.anchoredPosition = new Vector2(offset.x * target_image_scale, offset.y * target_image_scale);
            return true;
        }

        public static void StillHideSub(string layer, string page, string prefix_objname)
        {
            // Removes prefix_layer from the page; a missing object is ignored.
            NovelPageManager pageManager = GameObject.Find("NovelSceneRoot").GetComponent<NovelPageManager>();
            GameObject pageObject = null;
            if (page == "back")
            {
                pageObject = pageManager.GetBackPage();
            }
            else
            {
                pageObject = pageManager.GetForePage();
            }
            string objname = prefix_objname + "_" + layer;
            Transform objTransform = pageObject.transform.Find(objname);
            GameObject charObject = null;
            if (objTransform == null)
            {
                return;
            }
            else
            {
                charObject = objTransform.gameObject;
            }
            // Object.Destroy takes effect at the end of the frame, so a Find for this name later
            // in the same frame still returns the object.
            UnityEngine.Object.Destroy(charObject);
            return;
        }

        /// <summary>
        /// Destroys the object of each active Image under the fore page and then under the back
        /// page.
        /// </summary>
        public static void StillHideAll()
        {
            NovelPageManager pageManager = GameObject.Find("NovelSceneRoot").GetComponent<NovelPageManager>();
            GameObject pageObject = pageManager.GetForePage();
            Image[] still = pageObject.transform.GetComponentsInChildren<Image>();
            foreach (Image i in still)
            {
                UnityEngine.Object.Destroy(i.gameObject);
            }

            pageObject = pageManager.GetBackPage();
            still = pageObject.transform.GetComponentsInChildren<Image>();
            foreach (Image i in still)
            {
                UnityEngine.Object.Destroy(i.gameObject);
            }
        }

        /// <summary>
        /// Advances the auto-save ring and saves at once with first argument 7, without waiting for
        /// any save already in progress.
        /// </summary>
        public static void RequestAutoSave()
        {
            NovelSceneMain novelSceneMain = GameObject.Find("NovelSceneRoot").GetComponent<NovelSceneMain>();
            SingletonMonoBehaviour<UserData>.Instance.LastAutoSavedIndex += 1;
            // Index 19 plus one reaches 20 and is reset, so indices stay in 0..19.
            if (20 <= SingletonMonoBehaviour<UserData>.Instance.LastAutoSavedIndex)
            {
                SingletonMonoBehaviour<UserData>.Instance.LastAutoSavedIndex = 0;
            }
            novelSceneMain.SaveExec(7, SingletonMonoBehaviour<UserData>.Instance.LastAutoSavedIndex);
        }
        /// <summary>
        /// Waits for any running save, advances the same ring as RequestAutoSave, saves, then
        /// yields until that save finishes, so a caller resumes only after it.
        /// </summary>
        public static IEnumerator RequestAutoSaveAsync()
        {
            NovelSceneMain novelSceneMain = GameObject.Find("NovelSceneRoot").GetComponent<NovelSceneMain>();
            while (novelSceneMain.IsSaving == true)
            {
                yield return null;
            }

            SingletonMonoBehaviour<UserData>.Instance.LastAutoSavedIndex += 1;
            if (20 <= SingletonMonoBehaviour<UserData>.Instance.LastAutoSavedIndex)
            {
                SingletonMonoBehaviour<UserData>.Instance.LastAutoSavedIndex = 0;
            }
            novelSceneMain.SaveExec(7, SingletonMonoBehaviour<UserData>.Instance.LastAutoSavedIndex);
            while (novelSceneMain.IsSaving == true)
            {
                yield return null;
            }
            yield return null;
        }

        /// <summary>
        /// Same ring logic as RequestAutoSave, applied to LastQuickSavedIndex and saved with first
        /// argument 6.
        /// </summary>
        public static void RequestQuickSave()
        {
            NovelSceneMain novelSceneMain = GameObject.Find("NovelSceneRoot").GetComponent<NovelSceneMain>();
            SingletonMonoBehaviour<UserData>.Instance.LastQuickSavedIndex += 1;
            if (20 <= SingletonMonoBehaviour<UserData>.Instance.LastQuickSavedIndex)
            {
                SingletonMonoBehaviour<UserData>.Instance.LastQuickSavedIndex = 0;
            }
            novelSceneMain.SaveExec(6, SingletonMonoBehaviour<UserData>.Instance.LastQuickSavedIndex);
        }
        /// <summary>
        /// Shows the saving dialog, waits 0.2 s with WaitForSecondsRealtime, which ignores
        /// Time.timeScale, and then saves in the same way as RequestAutoSaveAsync.
        /// </summary>
        public static IEnumerator RequestQuickSaveAsync()
        {
            CommonDialog.DispMessageDialog(SystemMessageDataManager.GetMessage(MyApplication.Label.SystemMessage.MENU_QUICKSAVE_SAVING), 0f);
            yield return new WaitForSecondsRealtime(0.2f);
            NovelSceneMain novelSceneMain = GameObject.Find("NovelSceneRoot").GetComponent<NovelSceneMain>();
            while (novelSceneMain.IsSaving == true)
            {
                yield return null;
            }

            SingletonMonoBehaviour<UserData>.Instance.LastQuickSavedIndex += 1;
            if (20 <= SingletonMonoBehaviour<UserData>.Instance.LastQuickSavedIndex)
            {
                SingletonMonoBehaviour<UserData>.Instance.LastQuickSavedIndex = 0;
            }
            novelSceneMain.SaveExec(6, SingletonMonoBehaviour<UserData>.Instance.LastQuickSavedIndex);
            while (novelSceneMain.IsSaving == true)
            {
                yield return null;
            }
            yield return null;
        }
    }
}
