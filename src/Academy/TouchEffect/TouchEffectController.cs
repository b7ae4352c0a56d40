/*
 * Shows an animated effect at the pointer. Awake instantiates the prefab under this camera's
 * object. Update moves the effect to the pointer while the primary button is held, plays "loop" on
 * press and triggers "out" on release. A static flag set through SetActive, which SceneManager
 * turns off while the loading icon is shown, makes Update trigger "out" every frame instead.
 */
using UnityEngine;

namespace Academy.TouchEffect
{
    /// <summary>
    /// タッチ位置にエフェクトを表示
    /// </summary>
    public class TouchEffectController : MonoBehaviour
    {
        [SerializeField]
        private Transform _touch_eff_prefab;
        /// <summary>
        /// Static so that callers can toggle it without a reference; Awake resets it to true, so a
        /// newly created controller re-enables effects.
        /// </summary>
        private static bool _isActive;
        private Camera _camera;
        private Transform _child;
        private Animator _animator;

        /// <summary>
        /// エフェクトの有効/無効を切り替え
        /// </summary>
        public static void SetActive(bool active)
        {
            _isActive = active;
        }

        void Awake()
        {
            _camera = GetComponent<Camera>();
            _child = Object.Instantiate<Transform>(_touch_eff_prefab);
            _child.parent = transform;
            _animator = _child.GetComponentInChildren<Animator>();
            _isActive = true;
        }

        void Update()
        {
            // While inactive, "out" is set on every frame and no input is read.
            if (!_isActive)
            {
                _animator.SetTrigger("out");
                return;
            }

            if (Input.GetMouseButtonUp(0))
            {
                _animator.SetTrigger("out");
            }
            else if (Input.GetMouseButtonDown(0))
            {
                SetPosition();
                IsTouch();
            }
            else if (Input.GetMouseButton(0))
            {
                SetPosition();
            }
        }

        /// <summary>
        /// タッチ位置に移動
        /// </summary>
        private void SetPosition()
        {
            _child.localPosition = _camera.ScreenToWorldPoint(Input.mousePosition);
        }

        /// <summary>
        /// タッチ時のアニメーション再生
        /// </summary>
        private void IsTouch()
        {
            _animator.Play("loop");
        }
    }
}
