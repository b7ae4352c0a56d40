/*
 * Base for manager components bound to a scene controller of type T. Initialize is the only place
 * scene_controller_ and transform_ are set, so it must run before use, and overrides must call it.
 */
using UnityEngine;

namespace Academy.Common
{
    /// <summary>
    /// マネージャベースクラス
    /// </summary>
    public class ManagerBase<T> : MonoBehaviour
        where T : SceneControllerBase
    {
        #region プロパティ
        /// <summary>トランスフォーム</summary>
        public Transform transform_ { get; private set; }
        /// <summary>シーンコントローラー</summary>
        public T scene_controller_ { get; private set; }
        #endregion

        #region MonoBehaviour
        /// <summary>
        /// 初期化
        /// </summary>
        public virtual void Initialize( T controller )
        {
            this.scene_controller_ = controller;
            this.transform_ = this.GetComponent<Transform>();
        }
        #endregion
    }
}
