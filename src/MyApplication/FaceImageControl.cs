/*
 * Shows face sprites on two child images that take turns. Each Disp swaps which one is in front,
 * puts the new sprite on it and shows it, and hides the other, so the old face can leave while the
 * new one appears. Update then clears the sprite and disables the Image of whichever object is
 * hidden and no longer moving. Showing or hiding a face also tells MessWinSetting to narrow or
 * restore the message text area.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;
namespace MyApplication
{
	public class FaceImageControl : MonoBehaviour 
	{
		GameObject faceImage00;
		GameObject faceImage01;

		GameObject fore_obj;
		GameObject back_obj;

		/// <summary>
		/// Both children start hidden, and faceImage00 is the first front object. Start must run
		/// before Disp, Hide or the queries, because they all read fore_obj and back_obj.
		/// </summary>
		void Start () {
			faceImage00 = transform.Find ("FaceImage00").gameObject;
			faceImage01 = transform.Find ("FaceImage01").gameObject;
			faceImage00.GetComponent<TweenDispControl>().hide();
			faceImage01.GetComponent<TweenDispControl>().hide();
			faceImage00.GetComponent<TweenDispControl>().change_immediate();
			faceImage01.GetComponent<TweenDispControl>().change_immediate();
			fore_obj = faceImage00;
			back_obj = faceImage01;
		}

		// Update is called once per frame
		void Update () 
		{
			// Nothing needs clearing once neither image has a sprite.
			if(fore_obj.GetComponent<Image>().overrideSprite == null &&
				back_obj.GetComponent<Image>().overrideSprite == null){
				return ;
			}

			if(back_obj.GetComponent<TweenDispControl>().is_disp() == false &&
				back_obj.GetComponent<TweenDispControl>().is_moving() == false){
				back_obj.GetComponent<Image>().overrideSprite = null;
				back_obj.GetComponent<Image>().enabled = false;
			}
			if(fore_obj.GetComponent<TweenDispControl>().is_disp() == false &&
				fore_obj.GetComponent<TweenDispControl>().is_moving() == false){
				fore_obj.GetComponent<Image>().overrideSprite = null;
				fore_obj.GetComponent<Image>().enabled = false;
			}
		}

		internal void Disp(string image_filename)
		{
            // The atlas key is the file name up to its first underscore, so "abc_01" is looked up
            // in atlas "abc".
            SpriteAtlas atlas = (SpriteAtlas)SingletonMonoBehaviour<MyAssetBundleManager>.Instance.GetData("fgimage_pack", image_filename.Substring(0, image_filename.IndexOf("_")));

            Sprite orig_sprite = atlas.GetSprite(image_filename);

			if(!orig_sprite){
				Debug.LogError("Image:" + image_filename + " is not found.");
				return ;
			}

			SwapObj();
			fore_obj.GetComponent<Image>().overrideSprite = orig_sprite;
			fore_obj.GetComponent<Image>().enabled = true;
			RectTransform fore_rect = fore_obj.GetComponent<RectTransform>();
			// Shown at half the size recorded for the image. The x position is half the target
			// resolution width minus half the displayed width, so a 400-wide image is shown 200
			// wide at half the resolution minus 100.
			fore_rect.sizeDelta = new Vector2( SingletonMonoBehaviour<FgImageDataManager>.Instance.GetFgImageData( image_filename ).width * 0.5f, SingletonMonoBehaviour<FgImageDataManager>.Instance.GetFgImageData( image_filename ).height * 0.5f );
			fore_rect.SetLocalPositionX(Event.NovelUtil.target_image_resolution_x / 2 - fore_rect.sizeDelta.x / 2);

			fore_obj.GetComponent<TweenDispControl>().disp();
			back_obj.GetComponent<TweenDispControl>().hide();
			Event.MessWinSetting.SetFaceDispMode(true);
		}
		internal void Hide()
		{
			fore_obj.GetComponent<TweenDispControl>().hide();
			Event.MessWinSetting.SetFaceDispMode(false);
		}

		void SwapObj()
		{
			if(fore_obj == faceImage00){
				fore_obj = faceImage01;
				back_obj = faceImage00;
			}else{
				fore_obj = faceImage00;
				back_obj = faceImage01;
			}
		}

		internal bool IsMoving(){
			return back_obj.GetComponent<TweenDispControl>().is_moving() || fore_obj.GetComponent<TweenDispControl>().is_moving();
		}
		internal bool IsDisp(){
			return fore_obj.GetComponent<TweenDispControl>().is_disp() || back_obj.GetComponent<TweenDispControl>().is_disp();
		}
	}
}
