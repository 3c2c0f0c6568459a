/*
 * Plays background music, sound effects and voice through pools of AudioSources that live on one
 * object kept across scene loads. Music uses two sources that take turns during crossfades, plus a
 * table of priority layers: the highest layer holding a label decides what plays, and lower layers
 * keep their label so StopBGM can bring it back. Each frame, Update pushes the mute flag and the
 * voice volume to every source, and UpdateBGM eases the active music source toward its layer's
 * target volume. Clips are loaded on first use from three asset bundles opened in Start and cached
 * by file name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MyApplication.Label;

namespace MyApplication {
    public class SoundManager : MonoBehaviour {
        /// <summary>
        /// Filled on the first Instance access and kept after that.
        /// </summary>
        protected static SoundManager instance;

        /// <summary>
        /// Searches the scene only while the cached value is null; if no SoundManager exists, it
        /// logs an error and returns null.
        /// </summary>
        public static SoundManager Instance {
            get {
                if(instance == null) {
                    instance = (SoundManager)FindObjectOfType(typeof(SoundManager));
                    if (instance == null) {
                        Debug.LogError("SoundManager Instance Error");
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Index, 0 or 1, of the BGMsource entry that holds the current music; the other entry is
        /// the one a crossfade fades in.
        /// </summary>
        int active_bgmsource = 0;
        int deactive_bgmsource { get{ return active_bgmsource == 0 ? 1 : 0; } }
        AudioSource [] BGMsource = new AudioSource[2];

        /// <summary>
        /// Per-source state for a sound effect; key tags sounds so that ChangeSEVolume and StopSE
        /// can reach one group, and -1 means no key.
        /// </summary>
        class SEHandle {
            public AudioSource audio_source;
            public IEnumerator fadeCoroutine;
            public int key;
            /// <summary>
            /// Set while StopSE fades the sound out, so that ChangeSEVolume leaves it alone.
            /// </summary>
            public bool is_fadeout;

            public SEHandle() {
                key = -1;
                is_fadeout = false;
            }

            public void Clear() {
                key = -1;
                is_fadeout = false;
            }
            
        }
        
        /// <summary>
        /// Fixed pools of 20 effect sources and 16 voice sources; when every source is busy, PlaySE
        /// and PlayVoice drop the request without logging.
        /// </summary>
        SEHandle[] SEsources = new SEHandle[20];
        AudioSource[] VoiceSources = new AudioSource[16];
        Dictionary <string, AudioClip> BGM_map  = new Dictionary<string, AudioClip>();
        Dictionary <string, AudioClip> SE_map  = new Dictionary<string, AudioClip>();
        Dictionary <string, AudioClip> Voice_map  = new Dictionary<string, AudioClip>();
        List<AudioClip> BGM;
        List<AudioClip> SE;
        List<AudioClip> VOICE;


        /// <summary>
        /// BGM and SE multiply every per-call volume, Voice is written to each voice source as it
        /// is, and Mute is pushed to all sources each frame.
        /// </summary>
        public SoundVolume master_volume = new SoundVolume();
        AssetBundle asset_bundle_bgm;
        AssetBundle asset_bundle_se;
        AssetBundle asset_bundle_voice;
        /// <summary>
        /// Non-null while a music fade-out is still running; PlayBGM checks it to choose how to
        /// crossfade.
        /// </summary>
        IEnumerator fadeOutCoroutine;
        IEnumerator fadeInCoroutine;

        /// <summary>
        /// A larger value means a higher priority; PRIORITY_MAX is the top index that the scans
        /// start from, and NUM sizes the layer table.
        /// </summary>
        public enum BGM_LAYER {
            FIELD_DEFAULT = 0,
            EVENT = 1,
            BATTLE = 2,

            PRIORITY_MAX = 3,
            NUM = 4,
        }
        
        /// <summary>
        /// The label requested on one layer, its target volume, and the speed in volume units per
        /// second that UpdateBGM uses to reach that target.
        /// </summary>
        struct BgmLayerWork {
            public BGM                  playing_bgm;
            public float                target_volume;
            public float                change_speed;
        }
        BgmLayerWork[] bgm_layer_work = new BgmLayerWork[(int)BGM_LAYER.NUM];

        void Awake(){

                // The count includes this object, so any second tagged object makes this one
                // destroy itself.
                GameObject [] obj = GameObject.FindGameObjectsWithTag("SoundManager");

                if(obj.Length > 1){
                        Destroy(this.gameObject);
                }else{
                        DontDestroyOnLoad(this.gameObject);
                }

                for(int i = 0; i < BGMsource.Length; i++){
                    BGMsource[i] = gameObject.AddComponent<AudioSource>();
                    BGMsource[i].loop = true;
                }

                for(int i = 0; i < SEsources.Length; i++){
                    SEsources[i] = new SEHandle();
                    SEsources[i].audio_source = gameObject.AddComponent<AudioSource>();
                }

                for(int i = 0; i < VoiceSources.Length; i++){
                    VoiceSources[i] = gameObject.AddComponent<AudioSource>();
                }

                // Every layer starts with no label; target_volume keeps the struct default of 0
                // until PlayBGM sets it.
                for(int i = 0; i < bgm_layer_work.Length; i++) {
                    bgm_layer_work[i].playing_bgm = MyApplication.Label.BGM.INVALID;
                    bgm_layer_work[i].change_speed = 1.0f;
                }
        }

        void TryLoadSE(string filename) {
            if(SE_map.ContainsKey(filename))
                return;

            var clip = asset_bundle_se.LoadAsset(filename) as AudioClip;
            // Cached under the requested name so the bundle is read only on the first request; a
            // missing clip is not cached, and the caller logs it as not found.
            if(clip != null)
                SE_map.Add(filename, clip);
        }
        /// <summary>
        /// Uses the same caching as TryLoadSE, on the voice bundle.
        /// </summary>
        void TryLoadVoice(string filename) {
            if(Voice_map.ContainsKey(filename))
                return;

            var clip = asset_bundle_voice.LoadAsset(filename) as AudioClip;
            if(clip != null)
                Voice_map.Add(filename, clip);
        }
        void TryLoadBGM(string filename) {
            if(BGM_map.ContainsKey(filename))
                return;

            var clip = asset_bundle_bgm.LoadAsset(filename) as AudioClip;
            if(clip != null)
                BGM_map.Add(filename, clip);
        }

        /// <summary>
        /// The bundles open here, after every Awake, and the TryLoad methods read them, so clips
        /// load only once Start has run.
        /// </summary>
        void Start() {
            asset_bundle_bgm = LoadAssetBundleData.LoadAssetBundle("bgm");
            asset_bundle_se = LoadAssetBundleData.LoadAssetBundle("sound");
            asset_bundle_voice = LoadAssetBundleData.LoadAssetBundle("voice");
        }

        /// <summary>
        /// Mute is written every frame, so a mute set directly on a source is overwritten on the
        /// next frame.
        /// </summary>
        void Update() {
            foreach(var source in BGMsource) {
                source.mute = master_volume.Mute;
            }
            foreach(var source in SEsources) {
                source.audio_source.mute = master_volume.Mute;
            }
            foreach(var VoiceSource in VoiceSources) {
                VoiceSource.mute = master_volume.Mute;
            }
            foreach(var VoiceSource in VoiceSources)
                VoiceSource.volume = master_volume.Voice;

            UpdateBGM();
        }

        void UpdateBGM() {
            
            // While a fade-in is running, it controls the volume, and this method leaves the
            // volume alone.
            if(fadeInCoroutine != null)
                return;

            // Goes to silence at once instead of stepping down through MoveTowards.
            if(master_volume.BGM < 0.00001f) {
                BGMsource[active_bgmsource].volume = 0;
            }

            // Only the highest layer with a label drives the volume; the break stops the scan
            // there.
            for(int i = (int)BGM_LAYER.PRIORITY_MAX; i >= 0; i--) {
                if(bgm_layer_work[i].playing_bgm != MyApplication.Label.BGM.INVALID) {
                    float play_ratio = 1.0f;
                    // Example: target 1.0, master 0.8, with a voice playing, gives a goal of 1.0 ×
                    // 0.8 × 0.65 = 0.52.
                    if(IsPlayingVoice() && !UserData.Instance.GetFlag(UserData.Flags.DISABLE_DUCKING)) {
                        play_ratio = 0.65f;
                    }

                    // Example: fade_time 2 gives change_speed 0.5, so a 60 fps frame moves about
                    // 0.008; unscaled time keeps this running when timeScale is 0.
                    if(Mathf.Abs(BGMsource[active_bgmsource].volume - (bgm_layer_work[i].target_volume * master_volume.BGM * play_ratio) ) > 0.00001f) {

                        BGMsource[active_bgmsource].volume = Mathf.MoveTowards(BGMsource[active_bgmsource].volume, bgm_layer_work[i].target_volume * master_volume.BGM * play_ratio, bgm_layer_work[i].change_speed * Time.unscaledDeltaTime);
                            
                    }
                    break;
                }
            }

        }

        /// <summary>
        /// Without a crossfade, it restarts the active source with the new clip and stops the other
        /// source. With a crossfade, the current music fades out on one source while the new clip
        /// fades in on the other.
        /// </summary>
        void PlayBGM(AudioClip clip, float play_volume, bool is_crossfade = false, float fade_time = 0, float cross_fade_ratio = 1.0f) {

            // Stops an earlier fade-in so that it no longer drives a source's volume.
            stopFadeIn();
            
            if(!is_crossfade) {
                BGMsource[active_bgmsource].Stop();
                BGMsource[active_bgmsource].volume = play_volume * master_volume.BGM;
                BGMsource[active_bgmsource].clip = clip;
                BGMsource[active_bgmsource].loop = true;
                BGMsource[active_bgmsource].Play();
                if(BGMsource[deactive_bgmsource].isPlaying)
                    BGMsource[deactive_bgmsource].Stop();
            }
            else {
                // A fade-out from an earlier crossfade is still running, so the active source is
                // already the incoming one; its clip is replaced and faded in again, and no second
                // fade-out starts.
                if(fadeOutCoroutine != null) {
                    BGMsource[active_bgmsource].clip = clip;
                    // Example: fade_time 2 and ratio 0.5 delay the fade-in by 1 s; ratio 1 starts
                    // it at once. The source starts playing only after that delay.
                    fadeInCoroutine = fadeInBGM(BGMsource[active_bgmsource], fade_time, 0, play_volume, (1-cross_fade_ratio)*fade_time);
                    StartCoroutine(fadeInCoroutine);
                }
                else {
                    // The flip of active_bgmsource makes the source that is fading in the one that
                    // later calls act on.
                    fadeOutCoroutine = fadeOutBGM(BGMsource[active_bgmsource], fade_time);
                    StartCoroutine(fadeOutCoroutine);
                    BGMsource[deactive_bgmsource].clip = clip;
                    fadeInCoroutine = fadeInBGM(BGMsource[deactive_bgmsource], fade_time, 0, play_volume, (1-cross_fade_ratio)*fade_time);
                    StartCoroutine(fadeInCoroutine);
                    active_bgmsource = deactive_bgmsource;
                }
            }
        }

        public MyApplication.Label.BGM GetPlayingBGM(BGM_LAYER layer) {
            return bgm_layer_work[(int)layer].playing_bgm;
        }

        /// <summary>
        /// Records the label on the layer, but changes the sound only when no higher layer holds a
        /// label; otherwise StopBGM plays the stored label once the higher layers clear.
        /// </summary>
        public void PlayBGM(MyApplication.Label.BGM bgm_label, BGM_LAYER layer, float play_volume = 1.0f, bool is_crossfade = false, float fade_time = 0, float cross_fade_ratio = 1.0f) {

            if(bgm_label == MyApplication.Label.BGM.INVALID) {
                return;
            }

            // Set even when the label does not change, so calling again with the same label
            // changes its volume through UpdateBGM.
            bgm_layer_work[(int)layer].target_volume = play_volume;

            if(bgm_layer_work[(int)layer].playing_bgm == bgm_label) {
                // Example: fade_time 4 gives 0.25 per second; zero or a negative time gives 1 per
                // second.
                if(fade_time > 0.00001f) {
                    bgm_layer_work[(int)layer].change_speed = 1.0f / fade_time;
                }
                else {
                    bgm_layer_work[(int)layer].change_speed = 1.0f;
                }
                return;
            }
            bgm_layer_work[(int)layer].playing_bgm = bgm_label;

            // A higher layer is playing, so the label waits here without being played.
            for(int i = (int)layer+1; i < (int)BGM_LAYER.NUM; i++) {
                if(bgm_layer_work[i].playing_bgm != MyApplication.Label.BGM.INVALID) {
                    return;
                }
            }

            // If the clip is missing, the error is logged, but the layer still keeps the label.
            TryLoadBGM(BGMLabel.GetFileName(bgm_label));
            AudioClip clip;
            if(BGM_map.TryGetValue(BGMLabel.GetFileName(bgm_label), out clip)) {
                PlayBGM(clip, play_volume, is_crossfade, fade_time, cross_fade_ratio);
            }
            else {
                Debug.LogError("audioclip: " + BGMLabel.GetFileName(bgm_label) + " is not found.");
            }
        }

        /// <summary>
        /// Acts only on the active source; a source that is still fading out keeps playing.
        /// </summary>
        public void PauseBGM() {
            BGMsource[active_bgmsource].Pause();
        }

        public void UnpauseBGM() {
            BGMsource[active_bgmsource].UnPause();
        }

        /// <summary>
        /// Takes effect only while the music plays; ResetBGMLoopFlag turns looping back on for both
        /// sources.
        /// </summary>
        public void SetBGMLoopFlag(bool flag) {
            if(IsBGMPlaying()) {
                BGMsource[active_bgmsource].loop = flag;
            }
        }

        public void ResetBGMLoopFlag() {
            for (int i = 0; i < BGMsource.Length; i++) {
                BGMsource[i].loop = true;
            }
        }

        public bool IsBGMPlaying() {
            return BGMsource[active_bgmsource].isPlaying;
        }

        /// <summary>
        /// Targets the highest layer holding a label, or FIELD_DEFAULT when none does; UpdateBGM
        /// then moves toward the new volume at 1 / fade_time per second.
        /// </summary>
        public void ChangeBGMVolume(float play_volume, float fade_time = 2.0f) {

            BGM_LAYER playing_layer = BGM_LAYER.FIELD_DEFAULT;
            for(int i = (int)BGM_LAYER.PRIORITY_MAX; i>=0; i--) {
                if(bgm_layer_work[i].playing_bgm != MyApplication.Label.BGM.INVALID) {
                    playing_layer = (BGM_LAYER)i;
                    break;
                }
            }

            bgm_layer_work[(int)playing_layer].target_volume = play_volume;

            if(fade_time > 0.00001f) {
                bgm_layer_work[(int)playing_layer].change_speed = 1.0f / fade_time;
            }
            else {
                bgm_layer_work[(int)playing_layer].change_speed = 1.0f;
            }

        }

        /// <summary>
        /// Clears the layer's label. If a higher layer still holds one, nothing you can hear
        /// changes; otherwise the nearest lower label is played again, or the music stops when no
        /// layer has one.
        /// </summary>
        public void StopBGM(BGM_LAYER layer, float fade_time = 0.5f) {

            if(bgm_layer_work[(int)layer].playing_bgm == MyApplication.Label.BGM.INVALID) {
                return;
            }
            
            bgm_layer_work[(int)layer].playing_bgm = MyApplication.Label.BGM.INVALID;
            
            for(int i = (int)layer+1; i < (int)BGM_LAYER.NUM; i++) {
                if(bgm_layer_work[i].playing_bgm != MyApplication.Label.BGM.INVALID) {
                    return;
                }
            }

            for(int i = (int)layer-1; i >= 0; i--) {
                if(bgm_layer_work[i].playing_bgm != MyApplication.Label.BGM.INVALID) {
                    {
                        // The label is cleared first, so PlayBGM does not take it as already
                        // playing and return without starting it.
                        MyApplication.Label.BGM lower_bgm = bgm_layer_work[i].playing_bgm;
                        bgm_layer_work[i].playing_bgm = MyApplication.Label.BGM.INVALID;
                        if(fade_time > 0.0f) {
                            // A ratio of 0.5 starts the lower music's fade-in halfway through
                            // fade_time, while the current music fades out.
                            PlayBGM(lower_bgm, (BGM_LAYER)i, bgm_layer_work[i].target_volume, true, fade_time, 0.5f);
                        }
                        else {
                            PlayBGM(lower_bgm, (BGM_LAYER)i, bgm_layer_work[i].target_volume, false, 0.0f, 1.0f);
                        }
                    }
                    return;
                }
            }

            // With no layer left, the music fades out and the index moves to the silent source so
            // the next PlayBGM starts on it. A fade-in still waiting or running is stopped first, so
            // it cannot start the stopped music again.
            stopFadeIn();
            if(fade_time > 0.0f){
                fadeOutCoroutine = fadeOutBGM(BGMsource[active_bgmsource], fade_time);
                StartCoroutine(fadeOutCoroutine);
                active_bgmsource = deactive_bgmsource;
            }
            else {
                // An immediate stop keeps the same source index, so the next PlayBGM uses this
                // source again.
                BGMsource[active_bgmsource].Stop();
                BGMsource[active_bgmsource].clip = null;
            }
        }

        /// <summary>
        /// When Time.deltaTime is near 0, as while timeScale is 0, unscaled time is used so the
        /// fade keeps going. Example: timeToFade 2, 0.5 s spent, toVolume 1, master 0.8 gives 0.25
        /// × 0.8 = 0.2. Clearing fadeInCoroutine at the end gives control back to UpdateBGM.
        /// </summary>
        IEnumerator fadeInBGM(AudioSource bgm, float timeToFade, float fromVolume, float toVolume, float delay) {
            if(delay > 0.0f) {
                yield return new WaitForSecondsRealtime(delay);
            }

            float spentTime = 0.0f;
            bgm.Play();

            while(true) {
                bool is_pausing =  Time.deltaTime < 0.0001f;
                float deltaTime = is_pausing ? Time.unscaledDeltaTime : Time.deltaTime;
                spentTime += deltaTime;
                if(spentTime > timeToFade) {
                    bgm.volume = toVolume * master_volume.BGM;
                    fadeInCoroutine = null;
                    break;
                }

                float rate = spentTime / timeToFade;
                float vol = Mathf.Lerp(fromVolume * master_volume.BGM, toVolume * master_volume.BGM, rate);
                bgm.volume = vol;
                yield return null;
            }
        }

        /// <summary>
        /// Fades from the source's volume at the time the fade starts down to 0, then stops the
        /// source; it advances time in the same way as fadeInBGM.
        /// </summary>
        IEnumerator fadeOutBGM(AudioSource bgm, float timeToFade) {
            float spentTime = 0.0f;
            float fromVolume = bgm.volume;

            while(true) {
                bool is_pausing =  Time.deltaTime < 0.0001f;
                float deltaTime = is_pausing ? Time.unscaledDeltaTime : Time.deltaTime;
                spentTime += deltaTime;
                if(spentTime > timeToFade) {
                    bgm.volume = 0;
                    bgm.Stop();
                    fadeOutCoroutine = null;
                    break;
                }

                float rate = spentTime / timeToFade;
                float vol = Mathf.Lerp(fromVolume, 0, rate);
                bgm.volume = vol;
                yield return null;
            }
        }

        /// <summary>
        /// Nulls the field even when no fade is running.
        /// </summary>
        void stopFadeIn() {
            if(fadeInCoroutine != null) {
                StopCoroutine(fadeInCoroutine);
            }
            fadeInCoroutine = null;
        }

        void stopFadeOut() {
            if(fadeOutCoroutine != null) {
                StopCoroutine(fadeOutCoroutine);
            }
            fadeOutCoroutine = null;
        }
        /// <summary>
        /// Takes the first idle source, which is one that is not playing, even if it carries a key
        /// from earlier use.
        /// </summary>
        void PlaySE (AudioClip audio_clip, float fade_time = 0, float volume = 1.0f, int key = -1, bool loop = false) {

            // Takes the first idle source, and resets whatever key, fade and fade flag it still
            // held from earlier use.
            foreach(var source in SEsources) {

                if(!source.audio_source.isPlaying){
                    source.Clear();
                    if(source.fadeCoroutine != null) {
                        StopCoroutine(source.fadeCoroutine);
                        source.fadeCoroutine = null;
                    }

                    if(fade_time > 0.0f){
                        // play sound from first (preventing appearing peak)
                        source.audio_source.clip = audio_clip;
                        source.audio_source.loop = loop;
                        source.audio_source.volume = master_volume.SE;
                        source.audio_source.Play();
                        source.key = key;

                        // StartCoroutine runs the first step at once, so the volume drops close to
                        // 0 before this call returns and then rises to volume over fade_time.
                        source.fadeCoroutine = fadeVolumeSE(source, fade_time, 0.0f, volume);
                        StartCoroutine(source.fadeCoroutine);
                    }
                    else {
                        source.audio_source.clip = audio_clip;
                        source.audio_source.loop = loop;
                        source.audio_source.volume = volume * master_volume.SE;
                        source.audio_source.Play();
                        source.key = key;
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// An INVALID label is ignored; any other label is played through its file name.
        /// </summary>
        public void PlaySE(MyApplication.Label.SE se_label, float fade_time = 0, float volume = 1.0f, int key = -1, bool loop = false) {
            if(se_label == MyApplication.Label.SE.INVALID) {
                return;
            }

            PlaySE(SELabel.GetFileName(se_label), fade_time, volume, key, loop);
        }

        /// <summary>
        /// Loads the clip on first use and logs an error if the SE bundle does not have it.
        /// </summary>
        public void PlaySE(string filename, float fade_time = 0, float volume = 1.0f, int key = -1, bool loop = false) {
            TryLoadSE(filename);
            AudioClip sec;
            if(SE_map.TryGetValue(filename, out sec)) {
                PlaySE(sec, fade_time, volume, key, loop);
            }
            else {
                Debug.LogError("audioclip: " + filename + " is not found.");
            }
        }
       
        /// <summary>
        /// Key -1 means every source, idle ones included, and a source that is fading out is always
        /// skipped.
        /// </summary>
        public void ChangeSEVolume(float fade_time = 0, float volume = 1.0f, int key = -1) {

            foreach(var source in SEsources) {

                if(key != -1)
                    if(source.key != key)
                        continue;

                if(source.is_fadeout)
                    continue;

                if(source.fadeCoroutine != null) {
                    StopCoroutine(source.fadeCoroutine);
                    source.fadeCoroutine = null;
                }

				if(fade_time > 0.0f)
				{
                    // When the master SE level is 0.001 or lower, the running fade is stopped, but
                    // no new fade starts and the volume stays where it is.
                    if(master_volume.SE > 0.001f)
                    {
                        // Gets the earlier per-call level back by dividing out the master level.
                        // Example: volume 0.4 with master 0.5 gives 0.8, capped at 1.
                        float fromVolume = Mathf.Min(1.0f, source.audio_source.volume / master_volume.SE);

                         source.fadeCoroutine = fadeVolumeSE(source, fade_time, fromVolume, volume);
                         StartCoroutine(source.fadeCoroutine);
                    }
				}
				else
				{
                    source.audio_source.volume = volume * master_volume.SE;
				}

            }
        }

        /// <summary>
        /// Key -1 stops every source. Without a fade, the source's clip and key are cleared at
        /// once.
        /// </summary>
        public void StopSE(float fade_time = 0, int key = -1) {
            foreach(var source in SEsources) {

                if(key != -1)
                    if(source.key != key)
                        continue;
                        
                if(source.fadeCoroutine != null) {
                    StopCoroutine(source.fadeCoroutine);
                    source.fadeCoroutine = null;
                }

                if(fade_time > 0.0f) {
                    source.fadeCoroutine = fadeOutSE(source, fade_time);
                    StartCoroutine(source.fadeCoroutine);
                    // Marks the fade-out so that ChangeSEVolume does not restart a fade on this
                    // source.
                    source.is_fadeout = true;
                }
                else {
                    source.audio_source.Stop();
                    source.audio_source.clip = null;
                    source.Clear();
                }
                
            }
        }

        /// <summary>
        /// Real time since startup makes the fade ignore timeScale; the master SE level is read on
        /// every step, so a change to it takes effect during the fade.
        /// </summary>
        IEnumerator fadeVolumeSE(SEHandle se_handle, float timeToFade, float fromVolume, float toVolume) {
            float startTime = Time.realtimeSinceStartup;

            while(true) {
                float spentTime = Time.realtimeSinceStartup - startTime;
                if(spentTime > timeToFade) {
                    se_handle.audio_source.volume = toVolume * master_volume.SE;
                    se_handle.fadeCoroutine = null;
                    break;
                }

                float rate = spentTime / timeToFade;
                float vol = Mathf.Lerp(fromVolume * master_volume.SE, toVolume * master_volume.SE, rate);
                se_handle.audio_source.volume = vol;
                yield return null;
            }
        }

        /// <summary>
        /// After Stop, it puts the volume back to its starting value and runs Clear, so the
        /// source's key and flag are reset for its next use.
        /// </summary>
        IEnumerator fadeOutSE(SEHandle se, float timeToFade) {
            float startTime = Time.realtimeSinceStartup;
            float fromVolume = se.audio_source.volume;

            while(true) {
                float spentTime = Time.realtimeSinceStartup - startTime;
                if(spentTime > timeToFade) {
                    se.audio_source.volume = fromVolume;
                    se.audio_source.Stop();
                    se.fadeCoroutine = null;
                    se.Clear();
                    break;
                }

                float rate = spentTime / timeToFade;
                float vol = Mathf.Lerp(fromVolume, 0, rate);
                se.audio_source.volume = vol;
                yield return null;
            }
        }

        /// <summary>
        /// Plays on the first idle voice source; its volume comes from master_volume.Voice, which
        /// Update sets each frame.
        /// </summary>
        public void PlayVoice(AudioClip clip) {
            
            foreach(var source in VoiceSources) {
                if(!source.isPlaying) {
                    source.clip = clip;
                    source.Play();
                    return;
                }
            }
        }

        public void PlayVoice(VOICE voice_label) {
            PlayVoice(VOICELabel.GetFileName(voice_label));
        }

        /// <summary>
        /// An index outside the VOICE list is ignored.
        /// </summary>
        public void PlayVoice(int index){
            if(0 <= index && index < VOICE.Count)
                PlayVoice(VOICE[index]);
        }

        public void PlayVoice(string filename) {
            TryLoadVoice(filename);
            AudioClip voice;
            if(Voice_map.TryGetValue(filename, out voice)) {
                PlayVoice(voice);
            }
            else {
                Debug.LogError("audioclip: " + filename + " is not found.");
            }
        }

        /// <summary>
        /// Stops every voice source and clears its clip.
        /// </summary>
        public void StopVoice() {
            foreach(var source in VoiceSources) {
                if(source == null) {
                    continue;
                }

                source.Stop();
                source.clip = null;
            }
        }

        /// <summary>
        /// A source counts only once its playback position has moved past 0. UpdateBGM uses this
        /// result to lower the music while a voice is heard.
        /// </summary>
        public bool IsPlayingVoice() {
            foreach(var source in VoiceSources) {
                if(source == null) {
                    continue;
                }
                if(source.isPlaying) {
                    if(source.time != 0) {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
