/*
 * Each frame, shows this object's Image only while the chosen UserData flag equals is_true_disp_,
 * and hides it otherwise, for example an icon that appears only when a setting is on.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MyApplication
{
    //汎用の自動非表示クラス

    //指定したユーザーフラグの値に応じてこのImageを表示/非表示する
    public class UserFlagAutoHide : MonoBehaviour {

        //手動でセットしてね
        public UserData.Flags flag_name_;
        public bool is_true_disp_;
        //手動セットはここまで

        // Use this for initialization
        void Start () {
            
        }
        
        // Update is called once per frame
        void Update () {
            // The Instance test comes first, so while no UserData exists the flag is not read and
            // the Image stays hidden.
            if( SingletonMonoBehaviour<UserData>.Instance && SingletonMonoBehaviour<UserData>.Instance.GetFlag( flag_name_ ) == is_true_disp_ )
            {
                gameObject.GetComponent<Image>().enabled = true;
            }
            else
            {
                gameObject.GetComponent<Image>().enabled = false;
            }
        }
    }
}
