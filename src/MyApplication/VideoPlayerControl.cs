/*
 * Plays a movie from streaming assets into a RawImage through a RenderTexture, with an optional
 * alpha fade-in and fade-out. Start must run first, because it creates the player and finds the
 * image. PlayMovie sets the URL, the durations and the starting alpha, then a coroutine waits for
 * preparation, starts playback and shows the image. Update drives both fades from the shared timer
 * and flags. StopMovie, or the end of a non-looping movie, sets hide_request_flag_, after which
 * alpha falls to zero and the image is hidden.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Video;
using UnityEngine.UI;
using MyApplication.Event;

namespace MyApplication
{
	public class VideoPlayerControl : MonoBehaviour
	{
		private VideoPlayer		video_player		= null;
		private RenderTexture	render_texture		= null;
		private RawImage		movie_image			= null;
		
		private float			fade_duration_		= 0.0f;
		private float			disp_alpha_			= 1.0f;
		private float			fadeout_duration_	= 0.0f;
		private float			fade_timer_			= 0.0f;

		private float			fadeout_start_alpha_= 0.0f;
		private bool			hide_request_flag_	= false;
		
		private bool			auto_hide_			= true;
		private bool			is_preparing_		= false;
		
		void Start()
		{
			video_player = gameObject.AddComponent<VideoPlayer>();
			
			// create render texture.
			int			width	= Mathf.RoundToInt(NovelUtil.target_image_resolution_x);
			int			height	= Mathf.RoundToInt(NovelUtil.target_image_resolution_y);
			render_texture			= new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32);	// アルファ有りじゃないと、黒枠が出てしまう
			render_texture.filterMode = FilterMode.Bilinear;

			// VideoPlayer に RenderTexture をセットする
			video_player.targetTexture = render_texture;
			
			// Audio
			video_player.audioOutputMode = VideoAudioOutputMode.AudioSource;		// Use AudioSource audio output mode
			video_player.EnableAudioTrack(0, true);
			
			// テクスチャの出力設定を変更
			// 何故か RenderTexture はアスペクト比が維持されないので、AspectRatioFit を使用する
			video_player.aspectRatio = VideoAspectRatio.Stretch;
		
			// シーン内から RawImage を取得
			Transform	movie_image_trans	= transform.parent.Find("MovieImage");
			// Expects a sibling object named MovieImage that carries a RawImage; without it, this
			// line throws NullReferenceException.
			movie_image						= movie_image_trans.GetComponent<RawImage>();
			
			// RawImage に RenderTexture をセットする
			movie_image.texture		= render_texture;
			movie_image.enabled		= false;
		}

		void Update()
		{
	        if( movie_image.enabled == false ) {
				return;
			}

			// Once the player has stopped, the image keeps showing until a hide is requested. With
			// auto_hide_ false, the end of a movie leaves the image on screen until StopMovie is
			// called.
			if( video_player.isPlaying == false ) {
				// 動画再生中ではない
		        if( movie_image.enabled == true && hide_request_flag_ ) {
					// フェードアウト
					fade_timer_ += Time.unscaledDeltaTime;
					if( fade_timer_ > fadeout_duration_ ) {
						movie_image.enabled = false;
					} else {
						if( fadeout_duration_ > 0.0f ) {
							Color color = movie_image.color;
							// Alpha falls linearly from its value at the stop request. For
							// example, start alpha 0.8, duration 2 and timer 0.5 give 0.8 -
							// 0.8*0.25 = 0.6. With a zero duration, the check above hides the
							// image on the first frame with a nonzero delta.
							color.a = fadeout_start_alpha_ - Mathf.Max(0,fadeout_start_alpha_*(fade_timer_/fadeout_duration_));
							movie_image.color = color;
						}
					}
				}
			} else {
				// 動画再生中
				
				// フェードイン
		        if( IsEndReached() ) {
					// A finished non-looping movie is stopped here. When auto_hide_ is set, its
					// fade-out starts from the current alpha and continues in the branch above
					// once isPlaying turns false.
					StopMovieImpl(true);
				} else {
					fade_timer_ += Time.unscaledDeltaTime;
					
					if( hide_request_flag_ == false ) {
						if( fade_duration_ > 0.0f ) {
							Color color = movie_image.color;
							// The fade-in is scaled by disp_alpha_. For example, duration 2,
							// disp_alpha 0.5 and timer 1 give 0.5*0.5 = 0.25, and alpha stays
							// capped at 0.5 from 2 seconds on.
							color.a = Mathf.Min(1.0f, fade_timer_/fade_duration_) * disp_alpha_;
							movie_image.color = color;
						}
					} else {
						// フェードアウト
						if( fade_timer_ > fadeout_duration_ ) {
							// A StopMovie request during playback fades here while the player
							// still runs. Once the time is up, the player is stopped and the image
							// hidden without a second fade.
							StopMovieImpl(false);
						} else {
							if( fadeout_duration_ > 0.0f ) {
								Color color = movie_image.color;
								color.a = fadeout_start_alpha_ - Mathf.Max(0,fadeout_start_alpha_*(fade_timer_/fadeout_duration_));
								movie_image.color = color;
							}
						}
					}
				}
			}
		}
		
		//--------------------------------------------------------
		// 再生
		public void PlayMovie( string movie_id, bool loop_flag=false, float fade_duration=0.0f, float disp_alpha=1.0f, bool auto_hide=true )
		{
			if (defs.DISABLE_VIDEO)
				return;

			auto_hide_		= auto_hide;
			disp_alpha_		= disp_alpha;
			
			// 開始処理へ
			is_preparing_	= true;
			
			// 日本語版有効、かつ、日本語版用のファイルが存在していたら差し替える
			string	path	= string.Empty;
			// With the Japanese-language flag set, a file of the same name under movie_fullHD_JP
			// is used when it exists on disk. Otherwise path is reset and the movie_fullHD folder
			// is used.
			if( SingletonMonoBehaviour<UserData>.Instance.GetFlag( UserData.Flags.LANG_JP ) ) {
				path	= Application.streamingAssetsPath + "/movie_fullHD_JP/" + movie_id;
				// ファイルチェック
				// ※ISO化したデータでの動作も考慮する
				if( System.IO.File.Exists( path ) == false ) {
					path	=	string.Empty;
				}
			}
			if( path == string.Empty ) {
				path = Application.streamingAssetsPath + "/movie_fullHD/" + movie_id;
			}
			
			video_player.url		= path;
			video_player.isLooping	= loop_flag;
						
			// AudioSource
			AudioSource	audio_source	= GetComponent<AudioSource>();
			if( audio_source ) {
				video_player.SetTargetAudioSource(0, audio_source);

			    video_player.controlledAudioTrackCount = 1;
				video_player.url = path;
			}
			
			
			
			fade_timer_ = 0;
			// A zero fade shows the image at disp_alpha_ at once. Any other value starts alpha at
			// 0 and uses the same length for the fade-in and the later fade-out;
			// SetFadeoutDurartion or StopMovie can override the fade-out length.
			if( fade_duration == 0.0f ) {
				fade_duration_		= 0;
				fadeout_duration_	= 0;
				Color color			= movie_image.color;
				color.a				= 1.0f * disp_alpha_;
				movie_image.color	= color;
			} else {
				fade_duration_		= fade_duration;
				fadeout_duration_	= fade_duration;
				Color color			= movie_image.color;
				color.a				= 0.0f;
				movie_image.color	= color;
			}
			hide_request_flag_		= false;

            StartCoroutine( PlayMovieCoroutine() );
		}
		
        private IEnumerator PlayMovieCoroutine()
        {
			// Polls once per frame until the player reports itself prepared; meanwhile
			// is_preparing_ keeps IsPlaying true.
			while( video_player.isPrepared == false ) {
                yield return null;
            }

			video_player.Play();
			movie_image.enabled = true;
			
			is_preparing_	= false;

			yield return null;
		}

		//--------------------------------------------------------
		// ビデオプレーヤー機能とは別にフェードアウト
		public void SetFadeoutDurartion( float fade_duration )
		{
			fadeout_duration_ = fade_duration;
		}
		
		public void StopMovie( float fade_duration=0.0f )
		{
			fadeout_duration_		= fade_duration;
			// Only requests the fade. Update lowers alpha from this starting value and stops or
			// hides once fade_timer_ passes fadeout_duration_.
			fadeout_start_alpha_	= movie_image.color.a;
			hide_request_flag_		= true;
			fade_timer_				= 0;
		}
		
		private void StopMovieImpl( bool is_fade )
		{
			if( auto_hide_ ) {
				if( is_fade ) {
					fadeout_start_alpha_	= movie_image.color.a;
					hide_request_flag_		= true;
					fade_timer_				= 0;
				} else {
					movie_image.enabled = false;
				}
			}
			video_player.Stop();
		}
		
		//--------------------------------------------------------
		// 再生管理
		public void PauseMovie()
		{
			if( IsPlaying() ) {
				video_player.Pause();
			}
		}
		
		public void ResumeMovie()
		{
			if( IsPlaying() ) {
				video_player.Play();
			}
		}
		
		//--------------------------------------------------------
		// 再生状況管理
		public bool IsEndReached()
		{
			return ( video_player.isLooping == false && video_player.frame == (long)video_player.frameCount );
		}
		
		// 映像再生中ならtrueを返す。
		internal bool IsPlaying()
		{
			// 終了判定
			bool is_end_reached		= IsEndReached();

			// ループ動画かつ、動画が表示されていない
			bool is_invalid			= (video_player.isLooping  && movie_image.enabled == false);
			bool is_aborted			= is_end_reached || is_invalid;
			
			// True while preparing, or when the end has not been reached and the movie is not a
			// looping one that is hidden.
			return ( is_preparing_ || !is_aborted );
		}
		
		internal bool IsPreparing()
		{
			return is_preparing_;
		}
		
		internal bool IsDisp()
		{
			// With video disabled, PlayMovie does nothing, and this reports the movie as shown.
			if( defs.DISABLE_VIDEO ) {
				return true;
			}
			
			return movie_image.enabled;
		}
	}
}
