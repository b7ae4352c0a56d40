/*
 * Shows one story picture through a UITexture inside a UIPanel. The image is loaded through the
 * scene's StoryManagerBase, cropped with the panel's clip region and faded with iTween. Initialize
 * must run first: it stores the manager and the GameObject that the load coroutine waits on and
 * that fades target. LoadTexture starts a coroutine that waits for Initialize and asks the manager
 * for the texture. Its callback frees the previous texture, sizes the widget to the image and
 * records the base alpha. Fades multiply that base alpha by a 0–1 factor, so SetAlpha and Fade
 * combine rather than overwrite each other.
 */
namespace Academy.Story {
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;
    using Academy.Story.BaseClass;
    using Encryption;
    public class AdvPictureObject : MonoBehaviour {
        #region Constant
        /// <summary>
        /// Relative picture path; LoadTextureCoroutine substitutes the file name and passes it with
        /// the install directory to the manager.
        /// </summary>
        private const string resouces_picture_path_ = "story/picture/{0:00}.png";
        #endregion
        #region Serialize Field
        [SerializeField]
        protected UIPanel panel_;
        [SerializeField]
        protected UITexture texture_;
        #endregion
        #region Variable
        // シーンマネージャーのインスタンス
        StoryManagerBase manager_;
        // ゲームオブジェクトのインスタンス
        GameObject gameobject_;

        // クリッピングの矩形
        UnityEngine.Rect clipping_rect_;
        /// <summary>
        /// Sentinel meaning no clip has been applied: SetClipRect leaves the panel alone for it,
        /// and a finished load clips to the whole image only while this value is stored.
        /// </summary>
        Rect invalid_rect_ = new Rect(-1, -1, -1, -1);

        /// <summary>
        /// False from the start of a load until its texture arrives.
        /// </summary>
        bool exist_texture_;
        // フェードの途中かどうか
        bool is_fading_;
        // アルファ値の初期値
        float alpha_;
        #endregion
        #region Property
        /// <summary>
        /// Also true before any load has been requested, since exist_texture_ starts false.
        /// </summary>
        public bool is_loading {
            get {
                return !exist_texture_;
            }
        }
        /// <summary>
        /// Set by Fade and cleared by OnCompleteFade, either when the tween ends or at once while
        /// the manager reports skipping.
        /// </summary>
        public bool is_fading {
            get {
                return is_fading_;
            }
        }
        #endregion

        #region Public Method

        /**
         * テクスチャの読み込み
         */
        public void LoadTexture( string filename, int index ) {
            // Returns at once; the texture arrives later, so callers poll is_loading.
            StartCoroutine( LoadTextureCoroutine( filename, index ) );
        }

        /**
         * テクスチャの読み込み
         */
        private IEnumerator LoadTextureCoroutine( string filename, int index ) {
            exist_texture_ = false;

            // Waits frame by frame until Initialize has stored gameobject_, because manager_ is
            // set in that same call and is needed below.
            while( gameobject_ == null ) {
                yield return 0;
            }

            // The index becomes the widget's draw depth.
            texture_.depth = index;

            string dir = CRI.BindModule.installTargetPath;
            string file = string.Format( resouces_picture_path_, filename );
            // LoadEncryptTextureData reads and decodes the file at once and then calls
            // OnLoadCompletedTexture.
            manager_.LoadEncryptTextureData( dir, file, OnLoadCompletedTexture );
        }

        /**
         * テクスチャ読み込み完了
         */
        void OnLoadCompletedTexture( string path, Texture texture ) {
            // 前のテクスチャをリソース解放
            DestroyResouce();

            texture_.mainTexture = texture;
            // The widget takes the image's pixel size, e.g. a 1024×512 image gives a 1024×512
            // widget, and SetClipRect measures its clip against that size.
            texture_.width = texture.width;
            texture_.height = texture.height;
            // A clip already set through SetClipRect is kept across reloads; only the sentinel is
            // replaced by a clip covering the whole image.
            if( clipping_rect_ == invalid_rect_ ) {
                SetClipRect( new Rect( 0, 0, texture.width, texture.height ) );
            }
            // The widget's alpha at load time becomes the base that fades scale.
            alpha_ = texture_.alpha;

            exist_texture_ = true;
        }

        /**
         * テクスチャの表示/非表示
         */
        public void SetVisible( bool visible ) {
            texture_.gameObject.SetActive( visible );
        }

        /**
         * テクスチャの色の変更
         */
        public void SetColor( Color color ) {
            // Setting color also replaces alpha, so the alpha is saved and put back to keep the
            // current fade or SetAlpha value.
            float alpha = texture_.alpha;
            texture_.color = color;
            texture_.alpha = alpha;
        }

        /**
         * テクスチャのアルファ値の変更
         */
        public void SetAlpha( float alpha ) {
            // Later fades scale this new base, e.g. SetAlpha(0.5) followed by a fade to 1 ends at
            // 0.5.
            texture_.alpha = alpha;
            // アルファの初期値も更新
            alpha_ = alpha;
        }

        /**
         * クリッピングの設定
         */
        public void SetClipRect( Rect rect ) {
            // Panel offsets are measured from the texture centre with y up, while rect is measured
            // from the top-left with y down. For a 1000×800 texture and rect (100, 50, 400, 300)
            // this gives x = -300 + 100 = -200 and y = 250 - 50 = 200.
            if ( rect != invalid_rect_ ) {
                float tex_width  = texture_.width;
                float tex_height = texture_.height;

                Vector2 clip_offset = Vector2.zero;                         //クリッピング用に使用するオフセット情報
                clip_offset.x = (tex_width - rect.width) / -2f + rect.x;    //テクスチャのサイズからクリッピングしたい範囲のサイズを引き、-2で割り中央にしたら渡ってきた値を加算してあげます。
                clip_offset.y = (tex_height - rect.height) / 2f - rect.y;   //テクスチャのサイズからクリッピングしたい範囲のサイズを引き、2で割り中央にしたら上にしたいので減算します。

                panel_.clipOffset            = clip_offset;                 //UIPanelのオフセットを変更してあげます。

                Vector4 clip_region = panel_.baseClipRegion;                //一旦コピーしてから横と縦のサイズを渡ってきた値に置き換えます
                clip_region.z = rect.width;
                clip_region.w = rect.height;
                
                panel_.baseClipRegion = clip_region;                        //クリップリージョンを置き換えます。
            }
            // Stored even for the sentinel, so OnLoadCompletedTexture can tell whether a clip was
            // ever applied.
            clipping_rect_ = rect;
        }

        /**
         * クリッピングのリセット
         */
        public void ResetClipRect() {
            // With a texture, the clip becomes the full widget size; without one it returns to the
            // sentinel, so the next load sets the full clip itself.
            if ( texture_.mainTexture != null ) {
                SetClipRect( new Rect( 0, 0, texture_.width, texture_.height ) );
            } else {
                SetClipRect( invalid_rect_ );
            }
        }

        /**
         * テクスチャのフェード
         */
        public void Fade( float from_alpha, float to_alpha, float fade_time ) {
            #region カレント処理
            if( !manager_.is_continue_skipping ) {                              // コンティニュースキップ中でない
                #region Tween
                is_fading_ = true;

                // If a tween is still running on this object, the new fade starts from the
                // widget's current alpha instead of from_alpha.
                from_alpha = ( iTween.Count( gameobject_ ) <= 0 ) ?
                    from_alpha : texture_.alpha;

                // Only one tween drives the alpha at a time.
                iTween.Stop( gameobject_ );

                // Fading toward zero leaves the object active, so a faded-out picture stays
                // enabled at alpha 0 until SetVisible(false).
                if( to_alpha > 0.0f ) {
                    SetVisible( true );
                }
                texture_.alpha = alpha_ * from_alpha;

                Hashtable param = new Hashtable();
                param.Add( "from", from_alpha );
                param.Add( "to", to_alpha );
                param.Add( "time", fade_time );
                // iTween calls these methods by name on the object, passing the tweened value to
                // OnFade.
                param.Add( "onupdate", "OnFade" );
                param.Add( "oncomplete", "OnCompleteFade" );

                iTween.ValueTo( gameobject_, param );
                #endregion
            } else {                                                            // コンティニュースキップ中
                #region スキップ処理
                // While skipping, the end alpha and completion are applied in the same frame
                // without a tween.
                iTween.Stop( gameobject_ );
                if( to_alpha > 0.0f ) {
                    SetVisible( true );
                }
                OnFade( to_alpha );
                OnCompleteFade();
                #endregion
            }
            #endregion
        }
        
        /**
         * Fade Update
         */
        private void OnFade( float value ) {
            // Scales the base alpha, e.g. a base of 0.8 and a value of 0.5 give 0.4.
            texture_.alpha = alpha_ * value;
        }

        /**
         * Fade 完了
         */
        private void OnCompleteFade() {
            is_fading_ = false;
        }
        #endregion
        #region Public Method for AdvPictureManager
        /**
         * 初期化
         */
        public void Initialize( StoryPictureManager pic_manager, StoryManagerBase scene_manager ) {
            manager_ = scene_manager;
            gameobject_ = gameObject;

            // A fresh object has no texture, so this stores the sentinel before any load.
            ResetClipRect();

            is_fading_ = false;
        }
        #endregion

        #region Protected, Private Method

        void OnDestroy() {
            // Frees the loaded texture before dropping the references.
            DestroyResouce();

            panel_ = null;
            texture_ = null;
            manager_ = null;
            gameobject_ = null;
        }

        void DestroyResouce() {
            // Destroys the texture the manager created for this object; it runs before each
            // replacement so earlier images are released.
            if ( texture_.mainTexture != null ) {
                Destroy( texture_.mainTexture );
                texture_.mainTexture = null;
            }
        }
        #endregion
    }
}
