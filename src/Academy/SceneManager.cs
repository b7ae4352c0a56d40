/*
 * Runs scene transitions and keeps a stack of scene ids for call-and-return navigation. NextScene,
 * CallToScene and BackToScene all go through StartChangeScene. It refuses a second request while
 * is_loading_ is set, records the previous and next ids and the argument, optionally fades out and
 * shows the loading icon, then starts _NextScene. That coroutine loads and activates the scene at
 * index 1 of the name list as an intermediate scene, releases unused assets, then loads and
 * activates the target scene. Last, it updates the current id, clears the loading flag and
 * disables the component. Scene ids index into names taken from Common.SceneName values 0 to 23.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Academy.Common;
using CRI;
using Academy.TouchEffect;

namespace Academy
{
    public class SceneManager : MonoBehaviour
    {

        #region member variables
        /// <summary>
        /// シーンスタック
        /// </summary>
        private Stack<int> scene_stack_ = new Stack<int>();
        /// <summary>
        /// Only changes when a transition targets a scene other than the current one, so reloading
        /// the current scene keeps the earlier value.
        /// </summary>
        private int before_scene_id_ = 0;
        private int current_scene_id_ = 0;
        /// <summary>
        /// Holds the target while a transition runs and is reset to -1 once it completes.
        /// </summary>
        private int next_scene_id_ = 0;
        /// <summary>
        /// Kept until it is read once through scene_argument, which clears it.
        /// </summary>
        private object scene_argument_;
        /// <summary>
        /// シーンネーム配列
        /// </summary>
		List<string> scenes_ = new List<string>();
		/// <summary>
		/// One 0.5 second wait object, reused for every delayed icon display.
		/// </summary>
		WaitForSeconds loading_icon_wait_time_ = new WaitForSeconds( 0.5f );
		/// <summary>
		/// Non-null only while a delayed icon display is pending; ActiveLoadingIcon uses it to
		/// avoid starting a second delay and to cancel the pending one.
		/// </summary>
		Coroutine loading_icon_wait_ = null;
        /// <summary>
        /// ロードアイコン
        /// </summary>
        [SerializeField]
        private GameObject loading_icon;
        [SerializeField]
        private LoadingText loading_text_;
        private bool is_loading_ = false;
        /// <summary>
        /// Refers to the scene load in progress only while _NextScene is waiting on it.
        /// </summary>
        AsyncOperation l_async;
        #endregion member variables

        #region member function
        /// <summary>
        /// 遷移の引数を取得
        /// </summary>
        public object scene_argument
        {
            get
            {
                // Reading clears the field, so the argument is handed out once and a second read
                // returns null.
                object ret_val = scene_argument_;
                scene_argument_ = null;
                return ret_val;
            }
        }
        /// <summary>
        /// ロード中か判定
        /// </summary>
        public bool is_loading
        {
            get
            {
                return is_loading_;
            }
        }
        /// <summary>
        /// 現在のシーンID
        /// </summary>
        public int current_scene_id
        {
            get
            {
                return this.current_scene_id_;
            }
            set
            {
                this.current_scene_id_ = value;
            }
        }
        /// <summary>
        /// 次のシーンのID
        /// </summary>
        public int next_scene_id
        {
            get
            {
                return this.next_scene_id_;
            }
        }
        /// <summary>
        /// 前のシーンのID
        /// </summary>
        public int before_scene_id
        {
            get
            {
                return this.before_scene_id_;
            }
        }
        /// <summary>
        /// シーンスタックの先頭を取得
        /// </summary>
        public int scene_stack_peek
        {
            get
            {
                // An empty stack returns -1, the same value BackToScene returns when it has
                // nothing to pop.
                if (this.scene_stack_.Count > 0)
                {
                    return this.scene_stack_.Peek();
                }
                Debug.Log("scene_stack is empty.");
                return -1;
            }
        }
        /// <summary>
        /// シーンスタックの個数
        /// </summary>
        public int scene_stack_count
        {
            get
            {
                return scene_stack_.Count;
            }
        }
        /// <summary>
        /// 任意のシーンがスタックに含まれているか判定
        /// </summary>
        public bool IsContainsSceneStack(int in_scene_id)
        {
            // 含まれているか判定して返します
            return this.scene_stack_.Contains(in_scene_id);
        }


        /// <summary>
        /// シーンスタックをクリア
        /// </summary>
        public void ClearSceneStack()
        {
            Debug.Log("ClearSceneStack");
            this.scene_stack_.Clear();
        }
        /// <summary>
        /// SceneIDのシーンに遷移する。(スタックを追加しない。
        /// </summary>
        public void NextScene(int in_scene_id, bool is_fade = true, bool is_loading_icon = true, object argument = null)
        {
            Debug.Log("NextScene");
            this.StartChangeScene(in_scene_id, is_fade, is_loading_icon, argument);
        }
        /// <summary>
        /// SceneIDのシーンに遷移する。(元のシーンをスタックに追加
        /// </summary>
        /// <returns>直前のシーンのID</returns>
        public int CallToScene(int in_scene_id, bool is_fade = true, bool is_loading_icon = true, object argument = null)
        {
            Debug.Log("CallToScene");
            // 直前のシーンIDを定義しておく
            int ret_scene_id = this.current_scene_id_;
            // 現在のシーンをスタックに追加
            if (!this.is_loading_)
            {
                // Skipped while a load runs because StartChangeScene will reject the request, so
                // no entry is pushed for a change that does not happen; the current id is still
                // returned.
                this.scene_stack_.Push(this.current_scene_id_);
            }
            this.StartChangeScene(in_scene_id, is_fade, is_loading_icon, argument);

            return ret_scene_id;
        }
        /// <summary>
        /// 直前のシーンへ戻る(スタックの先頭にあるシーンに戻る
        /// </summary>
        /// <returns>直前のシーンのID(スタックの先頭にあったシーン</returns>
        public int BackToScene(bool is_fade = true, bool is_loading_icon = true, object argument = null)
        {
            Debug.Log("BackToScene");
            // Stays -1 when the stack is empty and no transition is started.
            int ret_scene_id = -1;
            if (this.scene_stack_.Count > 0)
            {
                // If a load is already running the entry is only peeked, so it stays on the
                // stack and no change happens.
                ret_scene_id = this.is_loading_ ? this.scene_stack_.Peek() : this.scene_stack_.Pop();
                this.StartChangeScene(ret_scene_id, is_fade, is_loading_icon, argument);
            }
            else
            {
                Debug.LogError("scene_stack is empty!");
            }

            return ret_scene_id;
        }

        /// <summary>
        /// タイムスケールの変更
        /// </summary>
        public void SetTimeScale(float time_scale)
        {
            Time.timeScale = time_scale;
        }

        /// <summary>
        /// ロード中のテキストに変更
        /// </summary>
        public void SetLoadingText()
        {
            loading_text_.SetTextType(LoadingText.LoadingTextType.Loading);
        }

        /// <summary>
        /// 通信中のテキストに変更
        /// </summary>
        public void SetConnectingText()
        {
            loading_text_.SetTextType(LoadingText.LoadingTextType.Connecting);
        }

        // Loading中のアイコン
        public void ActiveLoadingIcon(bool isActive)
        {
			// Showing is delayed 0.5 seconds through DelayActiveLoadingIcon, so loads that finish
			// sooner never show the icon; hiding cancels any pending delay and hides at once.
			if ( isActive ) {
				if ( loading_icon_wait_ == null ) {
					loading_icon_wait_ = StartCoroutine( DelayActiveLoadingIcon() );
				}

			} else {
				if ( loading_icon_wait_ != null ) {
					StopCoroutine( loading_icon_wait_ );
					loading_icon_wait_ = null;
				}

				// isActive is false on this branch, so touch effects are re-enabled whenever the
				// icon is hidden.
				TouchEffectController.SetActive( !isActive );
				loading_icon.SetActive(isActive);
			}
        }

        #endregion
        #region private member function
        private void StartChangeScene(int in_scene_id, bool is_fade, bool is_loading_icon, object argument)
        {
            // Only one transition at a time: a second request only logs an error, and the ids,
            // argument, fade and icon are left untouched.
            if (is_loading_)
            {
                Debug.LogError("is already starting scene load!");
                return;
            }

            is_loading_ = true;
            scene_argument_ = argument;

            // sceneが遷移していればbeforeへ現在を格納
            if (in_scene_id != this.current_scene_id_)
            {
                this.before_scene_id_ = this.current_scene_id_;
            }

            this.next_scene_id_ = in_scene_id;
            // The component stays enabled only for the duration of a transition; completion and
            // Start set it back to false.
            this.enabled = true;

            if (is_fade)
            {
                GameSystem.fade_controller.FadeOut(100, 1.0f, 0.3f);
            }

            // With is_loading_icon false this hides the icon and cancels any pending delayed
            // display.
            ActiveLoadingIcon(is_loading_icon);

            StartCoroutine(_NextScene());
        }

		private IEnumerator DelayActiveLoadingIcon()
		{
			yield return loading_icon_wait_time_;

			// Cleared before the icon is shown, so a later ActiveLoadingIcon(true) can start a new
			// delay.
			loading_icon_wait_ = null;
			TouchEffectController.SetActive( false );
			loading_icon.SetActive( true );
		}
        #endregion
        void Awake()
        {
            // Builds the 24 scene names from the enum, so a scene id is the index of its name; for
            // example, id 5 loads ((SceneName)5).ToString().
            for (int i = 0; i < 24; ++i)
            {
                scenes_.Add(((Common.SceneName)i).ToString());
            }
        }

        // Use this for initialization
        void Start()
        {
            // Starts idle: icon hidden, touch effects enabled, and the component disabled until a
            // transition begins.
            this.ActiveLoadingIcon(false);
            this.is_loading_ = false;
            this.enabled = false;
        }

        /// <summary>
        /// シーンを遷移して、TheWorldを再生。それからNowシーンに向かう
        /// </summary>
        /// <returns></returns>
        private IEnumerator _NextScene()
        {
            //ポップアップを全て破棄前に連鎖フラグを切る
            GameSystem.popup_manager.Release();

			if ( GameSystem.scene_controller != null ) {
				GameSystem.scene_controller.ChangeScene();
			}

			// the world再生------------------------------------ここから

			// async(the world)をロード
			l_async = UnityEngine.Application.LoadLevelAsync( scenes_[ 1 ] );
			l_async.allowSceneActivation = false;						// 自動的にシーンに遷移しないようにする

			// ロード待ち
			while( !l_async.isDone ) {
				// With allowSceneActivation false, Unity stops progress at 0.9 and isDone stays
				// false, so the loop ends on the 0.9 check.
				if ( l_async.progress >= 0.9f ){
					break;
				}
				yield return 0;
			}

			// The intermediate scene is only activated after the fade-out has finished.
			while( GameSystem.fade_controller.IsFade() ) {			// なんちゃって（強引に、フェード処理を同期させる）
				yield return 0;
			}

			l_async.allowSceneActivation = true;		// 遷移してもいいよの許可

			l_async = null;


			// Waits three frames so that the intermediate scene activation takes place before the
			// cleanup below.
			for ( int i = 0; i < 3; ++i ) {
				yield return new WaitForEndOfFrame();						// フェード完了までにやればいい処理をWaitForEndOfFrameでずらす
			}

			// クリーン
			UIDrawCall.ReleaseInactive();
			// Runs after the intermediate scene has replaced the previous one, so assets used only
			// by the previous scene can be released before the target loads.
			Resources.UnloadUnusedAssets();
			GC.Collect();

			// next_scene_id_ indexes scenes_, so it must lie between 0 and 23.
			l_async = UnityEngine.Application.LoadLevelAsync( scenes_[ next_scene_id_ ] );
			l_async.allowSceneActivation = false;						// 自動的にシーンに遷移しないようにする

			// ロード待ち
                while( !l_async.isDone ) {
			        if ( l_async.progress >= 0.9f ){
				               break;
			        }
			        yield return 0;
                }
			// Unlike the intermediate scene, the target is activated without waiting for the fade.
			l_async.allowSceneActivation = true;		// 遷移してもいいよの許可

			l_async = null;


				// the world再生 -------------------成功--ここまで




			this.current_scene_id_ = this.next_scene_id_;
			this.next_scene_id_ = -1;
			// From here on, a new transition request is accepted.
			this.is_loading_ = false;
			this.enabled = false;

            // ランチャーをシーンに合わせる
            if (null != GameSystem.launcher)
            {
                // Refreshes the launcher button sprite for the scene that was just loaded.
                GameSystem.launcher.SetLauncherButtonSprite();
            }

			yield return 0;

		}
	}
}
