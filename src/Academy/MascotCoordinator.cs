/*
 * Drives four mascot images: right, left and two upper ones. Initialize sets the tuning values and
 * resets each slot, and LoadTextureMascot fetches a slot's PNG through a bind module and starts
 * its per-frame coroutine. Lower slots run a tilt-and-jump loop and upper slots run a bob-and-push
 * loop. A button press only sets is_commanded_jump_, which the running loop consumes on a later
 * frame. A lower loop ends when its slot hides or a newer call bumps animation_idx_; upper loops
 * are ended by StopCoroutine. OnEnable restarts shown slots, and Dispose frees textures and button
 * delegates.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Academy.CharacterAvatar;
using Academy.Common;
using Academy.UI;

namespace Academy {
    public class MascotCoordinator : MonoBehaviour {
        /// <summary>
        /// Each value is stored as an int in its slot's button return_flag, and PushMascot maps it
        /// back to a slot.
        /// </summary>
        public enum MascotType {
            Right,
            Left,
            RightUpper,
            LeftUpper,
        }

        /// <summary>
        /// Per-slot state shared by loading, the animation coroutines and the button handler. The
        /// first four fields are wired in the Inspector; the rest are set at run time.
        /// </summary>
        [System.Serializable]
        public class MascotParams {
            public GameObject base_obj_;
            public Transform root_trans_;
            public UITexture mascot_ui_tex_;
            public ButtonTemplate button_mascot_;

            [Tooltip("プログラムでセット")]
            public MascotType mascot_type_;

            [Tooltip("プログラムでセット")]
            public Texture2D mascot_tex_;

            /// <summary>
            /// Generation counter for the lower loop. Each MascotAnimation call increments it, and
            /// an older loop stops once its saved copy no longer matches. It starts at -1, so the
            /// first loop gets 0.
            /// </summary>
            [Tooltip("プログラムでセット")]
            public int animation_idx_ = -1; // プログラムでセット

            /// <summary>
            /// Set by PushMascot and cleared by whichever loop consumes it: the jump branch for
            /// lower slots or the push animation for upper ones.
            /// </summary>
            [Tooltip("プログラムでセット")]
            public bool is_commanded_jump_;    // プログラムでセット

            /// <summary>
            /// True only while the lower loop is inside JumpAnimation.
            /// </summary>
            [Tooltip("プログラムでセット")]
            public bool is_jumping_;    // プログラムでセット

            /// <summary>
            /// The root's local position, captured in InitializeMascotParams. Lower jumps start and
            /// end here, and each reset of a lower slot returns to it.
            /// </summary>
            [Tooltip("プログラムでセット")]
            public Vector3 default_root_posi_ = Vector3.zero;    // プログラムでセット

            /// <summary>
            /// Kept so that LoadTextureMascot and OnDisable can stop these coroutines with
            /// StopCoroutine. Only upper slots use them.
            /// </summary>
            public IEnumerator push_idle_coroutine_;
            public IEnumerator scale_animation_coroutine_;
        }

        [SerializeField]
        private MascotParams mascot_params_r_;

        [SerializeField]
        private MascotParams mascot_params_l_;

        [SerializeField]
        private MascotParams mascot_params_ru_;

        [SerializeField]
        private MascotParams mascot_params_lu_;

        public MascotParams mascot_params_r {
            get {
                return mascot_params_r_;
            }
        }

        public MascotParams mascot_params_l {
            get {
                return mascot_params_l_;
            }
        }

        public MascotParams mascot_params_ru {
            get {
                return mascot_params_ru_;
            }
        }

        public MascotParams mascot_params_lu {
            get {
                return mascot_params_lu_;
            }
        }

        /// <summary>
        /// Tuning for the lower slots. Initialize overwrites every numeric field, while the three
        /// curves keep their serialized values.
        /// </summary>
        [Serializable]
        private class MascotAnimationParams {
            public float min_time_jump_;
            public float max_time_jump_;
            public float distance_jump_;

            public float min_angle_jump_tilt_;
            public float max_angle_jump_tilt_;

            public float min_time_idle_tilt_;
            public float max_time_idle_tilt_;
            public float angle_idle_tilt_;

            public float min_wait_idle_tile_;
            public float max_wait_idle_tile_;

            public AnimationCurve jump_up_curve_;
            public AnimationCurve jump_down_curve_;

            public AnimationCurve tilt_curve_;
        }

        /// <summary>
        /// Tuning for the upper slots, taken wholly from serialized values because Initialize does
        /// not touch it. Every curve here is evaluated at elapsed seconds, not normalized time.
        /// </summary>
        [Serializable]
        private class UpperMascotAnimationParams {
            public float horizontal_power_;
            public float vertical_power_;

            public float scale_power_;

            public float push_vertical_power_;

            public AnimationCurve horizontal_curve_;
            public AnimationCurve vertical_curve_;

            public AnimationCurve scale_curve_;
            public AnimationCurve scale_vertical_curve_;

            public AnimationCurve push_vrtical_curve_;
        }

        [SerializeField]
        private MascotAnimationParams animation_;

        [SerializeField]
        private UpperMascotAnimationParams upper_animation_;

        /// <summary>
        /// Must run before LoadTextureMascot, because it wires the buttons and captures each root's
        /// rest position. Times are in seconds, angles in degrees (Euler z), and the jump distance
        /// is in the root's local units.
        /// </summary>
        public void Initialize() {
            animation_.min_time_jump_ = 0.25f;
            animation_.max_time_jump_ = 1f;
            animation_.distance_jump_ = 100f;
            animation_.min_angle_jump_tilt_ = 5f;
            animation_.max_angle_jump_tilt_ = 10f;
            animation_.min_time_idle_tilt_ = 0.25f;
            animation_.max_time_idle_tilt_ = 0.5f;
            animation_.angle_idle_tilt_ = 2.5f;
            animation_.min_wait_idle_tile_ = 0.5f;
            animation_.max_wait_idle_tile_ = 2f;

            mascot_params_r_.mascot_type_ = MascotType.Right;
            InitializeMascotParams(mascot_params_r_);

            mascot_params_l_.mascot_type_ = MascotType.Left;
            InitializeMascotParams(mascot_params_l_);

            mascot_params_ru_.mascot_type_ = MascotType.RightUpper;
            InitializeMascotParams(mascot_params_ru_);

            mascot_params_lu_.mascot_type_ = MascotType.LeftUpper;
            InitializeMascotParams(mascot_params_lu_);
        }

        /// <summary>
        /// Hides the slot and routes its button to PushMascot with the slot's type as the flag. It
        /// also destroys any texture from an earlier load and clears the animation flags.
        /// </summary>
        private void InitializeMascotParams(MascotParams mascot) {
            mascot.base_obj_.SetActive(false);
            mascot.button_mascot_.return_flag = (int)mascot.mascot_type_;
            mascot.button_mascot_.SetDelegate(new ButtonTemplate.DelegateFlag(this.PushMascot));

            if (mascot.mascot_tex_ != null) {
                GameObject.Destroy(mascot.mascot_tex_);
                mascot.mascot_tex_ = null;
            }

            mascot.animation_idx_ = -1;
            // Captured here, so the root must be at its rest position when Initialize runs; every
            // later lower-slot reset returns to this value.
            mascot.default_root_posi_ = mascot.root_trans_.localPosition;
            mascot.is_commanded_jump_ = false;
            mascot.is_jumping_ = false;

            InitializeMascotParamsByMyRoom(mascot);
        }

        /// <summary>
        /// Only on the MyRoom scene does the mascot texture get a UIDragScrollView. That lets
        /// drags on it scroll the MyRoom menu; the component is added once and left in place on
        /// later calls.
        /// </summary>
        private void InitializeMascotParamsByMyRoom(MascotParams mascot) {
            if (GameSystem.scene_manager.current_scene_id != (int)SceneName.MyRoom) {
                return;
            }

            var drag_scroll_view = mascot.mascot_ui_tex_.GetComponent<UIDragScrollView>();
            if (drag_scroll_view == null) {
                drag_scroll_view = mascot.mascot_ui_tex_.cachedGameObject.AddComponent<UIDragScrollView>();

                // The scroll view is looked up only when the component is first added. If the menu
                // or its UIScrollView is missing, the new component keeps no scroll view and only
                // a warning is logged.
                var my_room_manu = FindObjectOfType<MyRoom.MyRoomMenu>();
                UIScrollView scroll_view = null;
                if (my_room_manu != null) {
                    scroll_view = my_room_manu.GetComponent<UIScrollView>();
                }

                if (scroll_view != null) {
                    drag_scroll_view.scrollView = scroll_view;
                }
                else {
                    Debug.LogWarning("Failed to get scroll view.", base.gameObject);
                }
            }

        }

        /// <summary>
        /// リソースから顔のマスコットをロードする
        /// </summary>
        /// <returns>The texture mascot.</returns>
        /// <param name="data">Data.</param>
        /// <param name="bind">Bind.</param>
        public IEnumerator LoadTextureMascot(AvatarData data, CRI.BindModule bind) {
            if (data == null) {
                Debug.LogError("Data is null.");
                yield break;
            }

            // The category picks the slot. Any non-mascot category logs an error and leaves every
            // slot untouched.
            MascotParams mascot = null;

            if (data.avatar_category_id == (int)EquipCategory.MascotR) {
                mascot = mascot_params_r_;
            }
            else if (data.avatar_category_id == (int)EquipCategory.MascotL) {
                mascot = mascot_params_l_;
            }
            else if (data.avatar_category_id == (int)EquipCategory.MascotRU) {
                mascot = mascot_params_ru_;
            }
            else if (data.avatar_category_id == (int)EquipCategory.MascotLU) {
                mascot = mascot_params_lu_;
            }
            else {
                Debug.LogError("Invalid category id.");
                yield break;
            }

            // The slot is hidden before anything else, so an inactive avatar (avatar_id below 0)
            // leaves it hidden, as does a failed load below. Hiding also ends a running lower
            // loop, whose is_break tests activeInHierarchy.
            mascot.base_obj_.SetActive(false);

            if (!data.avatar_active) {
                yield break;
            }

            // Uses the same digit layout as AvatarID.GetResourceID, but with the category folded
            // by GetAvatarCategory, so both plain mascots share one image set and so do both upper
            // ones. The trailing null formats as empty. For example, sex 2, folded category 9, id
            // 45 and colour 1 give avatar_20904501.png.
            string filename = string.Format("avatar_{0:0}{1:00}{2:000}{3:00}{4}.png", data.avatar_sex, AvatarUtil.GetAvatarCategory(data.avatar_category_id), data.avatar_id, data.avatar_color_id, null);

            // The file is read only when the shown texture's name differs, so loading the same
            // avatar again just re-shows the slot and restarts its animation.
            if(mascot.mascot_ui_tex_.mainTexture == null || mascot.mascot_ui_tex_.mainTexture.name != filename) {

                yield return StartCoroutine(bind.LoadFile(this, filename));

                // After LoadFile, the bytes are expected in bind.load_files under the file name. A
                // missing key counts as a failed load and leaves the slot hidden.
                if (!bind.load_files.ContainsKey(filename)) {
                    Debug.LogError(string.Format("Failed to load file({0})", filename));
                    yield break;
                }

                // The previous texture is destroyed before being replaced so that it does not stay
                // in memory.
                if (mascot.mascot_tex_ != null) {
                    GameObject.Destroy(mascot.mascot_tex_);
                }

                // Created at 0 by 0, and LoadImage resizes it to the PNG's size. It is assigned to
                // the widget first, so MakePixelPerfect then sizes the widget to the decoded
                // image.
                mascot.mascot_tex_ = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                mascot.mascot_tex_.anisoLevel = 0;   // Anisotropic Filtering 無効

                mascot.mascot_ui_tex_.mainTexture = mascot.mascot_tex_;
                mascot.mascot_ui_tex_.fixedAspect = true;

                mascot.mascot_tex_.LoadImage(bind.load_files[filename]);
                mascot.mascot_ui_tex_.MakePixelPerfect();

                // Matches the collider to the widget's pixel size and moves its center half a
                // height down. For example, a 128 by 96 image gives a collider size of 128 by 96
                // and a center y of -48.
                BoxCollider box_collider = mascot.mascot_ui_tex_.GetComponent<BoxCollider>();
                if (box_collider != null) {
                    box_collider.size = new Vector3(
                        mascot.mascot_ui_tex_.width,
                        mascot.mascot_ui_tex_.height,
                        box_collider.size.z
                        );
                    box_collider.center = new Vector3(
                        box_collider.center.x,
                        -(box_collider.size.y / 2),
                        box_collider.center.z
                        );
                }

                // The check above compares against this name on the next call. RemoveFile drops
                // the raw bytes from the bind module once they are decoded.
                mascot.mascot_tex_.name = filename;
                bind.RemoveFile(filename);

                mascot.mascot_ui_tex_.mainTexture.name = filename;
            }

            // Reached only when the texture is current, whether it was freshly loaded or already
            // shown.
            mascot.base_obj_.SetActive(true);

            // Lower slots start a fresh MascotAnimation, whose increment of animation_idx_ makes
            // any older loop for the slot quit. Upper slots have no such counter, so their earlier
            // coroutines are stopped explicitly. The scale goes back to 1 in case a push was
            // stopped midway.
            if (data.avatar_category_id == (int)EquipCategory.MascotR
                || data.avatar_category_id == (int)EquipCategory.MascotL
            ) {
                StartCoroutine(MascotAnimation(mascot));
            }
            else {
                if (mascot.scale_animation_coroutine_ != null) {
                    StopCoroutine(mascot.scale_animation_coroutine_);
                    mascot.scale_animation_coroutine_ = null;
                    mascot.root_trans_.localScale = Vector3.one;
                }
                if (mascot.push_idle_coroutine_ != null) {
                    StopCoroutine(mascot.push_idle_coroutine_);
                }
                mascot.push_idle_coroutine_ = UpperMascotIdleAnimation(mascot);
                StartCoroutine(mascot.push_idle_coroutine_);
            }
        }

        /// <summary>
        /// Idle loop for lower slots: left and right tilts alternate with random waits, and a jump
        /// is inserted after a cycle when a press is pending. It runs until is_break fires.
        /// </summary>
        private IEnumerator MascotAnimation(MascotParams mascot) {
            mascot.is_commanded_jump_ = false;
            mascot.is_jumping_ = false;
            mascot.root_trans_.localPosition = mascot.default_root_posi_;
            mascot.root_trans_.localEulerAngles = Vector3.zero;

            mascot.animation_idx_++;
            int temp_animation_idx = mascot.animation_idx_;

            mascot.mascot_ui_tex_.ResizeCollider();

            {
                // is_break ends everything when the slot is gone or inactive, or when a newer call
                // has bumped animation_idx_. is_break_tilt also cuts a tilt or wait short as soon
                // as a press is pending, so a jump starts without waiting out the idle cycle.
                System.Func<bool> is_break = () => {
                    if (mascot == null || mascot.base_obj_ == null || !mascot.base_obj_.activeInHierarchy || temp_animation_idx != mascot.animation_idx_) {
                        return true;
                    }
                    return false;
                };

                System.Func<bool> is_break_tilt = () => {
                    if (is_break() || mascot.is_commanded_jump_) {
                        return true;
                    }
                    return false;
                };

                if (is_break()) {
                    yield break;
                }

                // The first tilt direction is random; later cycles alternate it.
                bool is_left_idle_tilt = UnityEngine.Random.value > 0.5f;

                float time_idle_tilt = 0;
                float angle_idle_tilt = 0;
                float wait_idle_tilt = 0;

                while (true) {
                    if (is_break()) {
                        yield break;
                    }

                    // The tilt angle scales with the tilt's duration. With the Initialize values,
                    // a 0.4 s tilt gives 2.5 * 0.4 / 0.5 = 2 degrees. When max_time_idle_tilt_ is
                    // not positive, the angle keeps its previous value instead of dividing by it.
                    time_idle_tilt = UnityEngine.Random.Range(animation_.min_time_idle_tilt_, animation_.max_time_idle_tilt_);

                    if (animation_.max_time_idle_tilt_ > 0.0f) {
                        angle_idle_tilt = animation_.angle_idle_tilt_ * (time_idle_tilt / animation_.max_time_idle_tilt_);
                    }

                    wait_idle_tilt = UnityEngine.Random.Range(animation_.min_wait_idle_tile_, animation_.max_wait_idle_tile_);

                    // Each tilt starts from the current angle, so flipping the direction each
                    // cycle swings the head across from one side to the other.
                    yield return StartCoroutine(TiltAnimation(mascot, is_left_idle_tilt, time_idle_tilt, angle_idle_tilt, is_break_tilt));

                    yield return StartCoroutine(CoroutineUtility.WaitLoop(wait_idle_tilt, is_break_tilt));

                    is_left_idle_tilt = !is_left_idle_tilt;

                    // The flag is cleared before the jump, so a press during the jump stays set.
                    // Because is_break_tilt then ends the next tilt and wait at once, that press
                    // triggers another jump right after.
                    if (!mascot.is_jumping_ && mascot.is_commanded_jump_) {

                        mascot.is_commanded_jump_ = false;
                        mascot.is_jumping_ = true;

                        yield return StartCoroutine(JumpAnimation(mascot, is_break));

                        mascot.is_jumping_ = false;
                        // The rest pose is also restored here because JumpAnimation skips its own
                        // reset when it is broken off.
                        mascot.root_trans_.localPosition = mascot.default_root_posi_;
                        mascot.root_trans_.localEulerAngles = Vector3.zero;

                        // Picks a new random direction after a jump, because the jump leaves the
                        // head upright.
                        is_left_idle_tilt = UnityEngine.Random.value > 0.5f;

                        yield return StartCoroutine(CoroutineUtility.WaitLoop(wait_idle_tilt, is_break_tilt));
                    }

                    // Guarantees at least one frame per cycle, so the loop cannot spin within a
                    // single frame when the tilt and wait both return at once.
                    yield return null;
                }
            }
        }

        /// <summary>
        /// 傾きアニメーション
        /// </summary>
        /// <returns>The tilt animation.</returns>
        private IEnumerator TiltAnimation(MascotParams mascot, bool is_left, float time, float angle_tilt, Func<bool> is_break) {
            // Euler z comes back in 0 to 360, so values above 180 are shifted into -180 to 180 to
            // make the interpolation take the short way. For example, 357 becomes -3, and tilting
            // to +2 then moves 5 degrees rather than -355.
            Vector3 from_angle = mascot.root_trans_.localEulerAngles;
            float from_angle_z = mascot.root_trans_.localEulerAngles.z;

            if (from_angle_z > 180f) {
                from_angle_z -= 360f;
            }

            // Positive z is the left tilt.
            float to_angle_z = is_left ? angle_tilt : -angle_tilt;
            float diff_angle_z = to_angle_z - from_angle_z;

            float timer = 0;

            while (true) {
                if (is_break()) {
                    yield break;
                }

                // A time of 0 exits before any division. The loop exits without writing a final
                // pose, so the angle ends at the last evaluated point (timer / time below 1), and
                // the next tilt starts from there.
                if (timer >= time) {
                    break;
                }

                mascot.root_trans_.localEulerAngles = new Vector3(
                    from_angle.x,
                    from_angle.y,
                    from_angle_z + ((diff_angle_z) * animation_.tilt_curve_.Evaluate(timer / time))
                );

                timer += Time.deltaTime;

                yield return null;
            }

            yield break;
        }

        /// <summary>
        /// ジャンプアニメ
        /// </summary>
        /// <returns>The jump animation.</returns>
        private IEnumerator JumpAnimation(MascotParams mascot, Func<bool> is_break) {
            if (is_break()) {
                yield break;
            }

            // With the Initialize values, a 0.5 s jump gives a distance of 100 * 0.5 / 1 = 50
            // units and two halves of 0.25 s each. The guard leaves the distance at 0 if the max
            // time is not positive.
            float time_jump = UnityEngine.Random.Range(animation_.min_time_jump_, animation_.max_time_jump_);
            float half_time_jump = time_jump / 2.0f;
            float distance_jump = 0.0f;

            if (animation_.max_time_jump_ > 0.0f) {
                distance_jump = animation_.distance_jump_ * (time_jump / animation_.max_time_jump_);
            }

            var left_angle_tilt_ = UnityEngine.Random.Range(animation_.min_angle_jump_tilt_, animation_.max_angle_jump_tilt_);
            var right_angle_tilt_ = UnityEngine.Random.Range(animation_.min_angle_jump_tilt_, animation_.max_angle_jump_tilt_);

            // In each half, a tilt runs alongside the move: left on the way up and right on the
            // way down. It is started without waiting, and only the move is awaited; both use the
            // same duration and the same is_break.
            StartCoroutine(TiltMoveAnimation(mascot, true, half_time_jump, left_angle_tilt_, is_break));
            yield return StartCoroutine(JumpMoveAnimation(mascot, true, half_time_jump, distance_jump, is_break));

            if (is_break()) {
                yield break;
            }

            StartCoroutine(TiltMoveAnimation(mascot, false, half_time_jump, right_angle_tilt_, is_break));
            yield return StartCoroutine(JumpMoveAnimation(mascot, false, half_time_jump, distance_jump, is_break));

            if (is_break()) {
                yield break;
            }

            // Snaps to the exact rest pose, since the move and tilt each stop at their last
            // evaluated frame.
            mascot.root_trans_.localPosition = mascot.default_root_posi_;
            mascot.root_trans_.localEulerAngles = Vector3.zero;

            yield break;
        }

        /// <summary>
        /// 首が捻りながら移動するアニメーション
        /// </summary>
        private IEnumerator TiltMoveAnimation(MascotParams mascot, bool is_left, float half_time_jump, float angle_tilt, Func<bool> is_break) {
            // Within one half of a jump, the head tilts out to to_angle_z over the first half of
            // that time and back toward zero over the second. For example, half_time_jump 0.25 s
            // puts the peak at 0.125 s. A zero half time exits before any division.
            bool is_peak = false;
            float time_peak = half_time_jump / 2.0f;

            Vector3 from_angle = mascot.root_trans_.localEulerAngles;
            float from_angle_z = mascot.root_trans_.localEulerAngles.z;

            // Uses the same shift into -180 to 180 as TiltAnimation, so the interpolation takes
            // the short way.
            if (from_angle_z > 180f) {
                from_angle_z -= 360f;
            }

            float to_angle_z = is_left ? angle_tilt : -angle_tilt;
            float diff_angle_z = to_angle_z - from_angle_z;

            float timer = 0;

            while (true) {
                if (is_break()) {
                    yield break;
                }

                if (timer >= half_time_jump) {
                    break;
                }

                // The peak is latched once, and from then on the second branch drives the angle
                // from to_angle_z back toward zero as the curve rises.
                if (!is_peak && timer >= time_peak) {
                    is_peak = true;
                }

                if (!is_peak) {
                    mascot.root_trans_.localEulerAngles = new Vector3(
                        from_angle.x,
                        from_angle.y,
                        from_angle_z + (diff_angle_z * animation_.tilt_curve_.Evaluate(timer / time_peak))
                    );
                }
                else {
                    mascot.root_trans_.localEulerAngles = new Vector3(
                        from_angle.x,
                        from_angle.y,
                        to_angle_z - (to_angle_z * animation_.tilt_curve_.Evaluate((timer - time_peak) / time_peak))
                    );
                }

                timer += Time.deltaTime;

                yield return null;
            }

            yield break;
        }

        /// <summary>
        /// 上側マスコットの待機アニメーション
        /// </summary>
        private IEnumerator UpperMascotIdleAnimation(MascotParams mascot) {
            // Bobs the root along the horizontal and vertical curves, evaluated at elapsed
            // seconds, around the local origin rather than default_root_posi_. A press freezes the
            // bob at the last drawn point and plays the push from there. Afterwards, the timer
            // resumes from that same point, so the bob continues without a jump.
            Vector3 from_position = Vector3.zero;
            Vector3 from_scale = Vector3.one;

            float timer = 0;
            float old_timer = 0;
            float vertical_diff = 0;
            float horizontal_diff = 0;

            // Unlike the lower loop, this check tests neither activity nor a generation counter,
            // so this loop runs until StopCoroutine ends it in LoadTextureMascot or OnDisable.
            System.Func<bool> is_break = () => {
                if (mascot == null || mascot.base_obj_ == null) {
                    return true;
                }
                return false;
            };

            // Drops any press made before this loop started.
            mascot.is_commanded_jump_ = false;

            while (true) {
                if (is_break()) {
                    yield break;
                }

                if (mascot.is_commanded_jump_) {
                    // old_timer holds the time of the last drawn frame, so these offsets reproduce
                    // the current position exactly and the push begins without a jump.
                    timer = old_timer;
                    vertical_diff = upper_animation_.vertical_power_ * upper_animation_.vertical_curve_.Evaluate(timer);
                    horizontal_diff = upper_animation_.horizontal_power_ * upper_animation_.horizontal_curve_.Evaluate(timer);

                    // Stored so that LoadTextureMascot and OnDisable can stop a push midway.
                    mascot.scale_animation_coroutine_ = null;
                    mascot.scale_animation_coroutine_ = PushUpperScaleMascotAnimation(
                        mascot,
                        from_position,
                        from_scale,
                        vertical_diff,
                        horizontal_diff,
                        is_break
                    );

                    yield return StartCoroutine(mascot.scale_animation_coroutine_);
                }
                else {
                    float horizontal = upper_animation_.horizontal_curve_.Evaluate(timer);
                    float vertical = upper_animation_.vertical_curve_.Evaluate(timer);

                    old_timer = timer;

                    mascot.root_trans_.localPosition = new Vector3(
                        from_position.x + (horizontal * upper_animation_.horizontal_power_),
                        from_position.y + (vertical * upper_animation_.vertical_power_),
                        from_position.z
                    );

                    timer += Time.deltaTime;
                }

                if (is_break()) {
                    yield break;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Grows the scale by scale_curve_ and adds the push curve on top of the frozen bob offset;
        /// z scale and z position are left unchanged. It ends when push_timer reaches the last key
        /// time of scale_curve_.
        /// </summary>
        private IEnumerator PushUpperScaleMascotAnimation(
            MascotParams mascot,
            Vector3 from_position,
            Vector3 from_scale,
            float in_vertical_diff,
            float in_horizontal_diff,
            System.Func<bool> in_is_break
        ) {
            float push_timer = 0;

            while (true) {
                if (in_is_break()) {
                    yield break;
                }

                float scale = upper_animation_.scale_curve_.Evaluate(push_timer);
                float v = upper_animation_.push_vrtical_curve_.Evaluate(push_timer);

                mascot.root_trans_.localScale = new Vector3(
                                                       from_scale.x + scale,
                                                       from_scale.y + scale,
                                                       from_scale.z
                );

                mascot.root_trans_.localPosition = new Vector3(
                                                       from_position.x + in_horizontal_diff,
                                                       from_position.y + in_vertical_diff + (v * upper_animation_.push_vertical_power_),
                                                       from_position.z
                );

                if (upper_animation_.scale_curve_.keys.Length > 0) {
                    var keyframe = upper_animation_.scale_curve_.keys;
                    var keyframe_time = keyframe[keyframe.Length - 1].time;

                    if (push_timer >= keyframe_time) {
                        // Clearing the flag here hands control back to the bobbing branch. A press
                        // made during the push has no effect, because the flag is already set.
                        mascot.is_commanded_jump_ = false;
                        break;
                    }

                    push_timer += Time.deltaTime;

                    // Clamping makes the final frame evaluate exactly at the last key. For
                    // example, with the last key at 0.3 s, a timer of 0.2 s and a 0.2 s frame
                    // step, the timer becomes 0.3. The next frame draws at 0.3 and then exits.
                    if (push_timer >= keyframe_time) {
                        push_timer = keyframe_time;
                    }
                }

                if (in_is_break()) {
                    yield break;
                }

                yield return null;
            }

            yield break;
        }

        /// <summary>
        /// Moves between the rest position and the rest position raised by distance on y, reversing
        /// the ends on the way down.
        /// </summary>
        private IEnumerator JumpMoveAnimation(MascotParams mascot, bool is_up, float half_time_jump, float distance, Func<bool> is_break) {
            Vector3 jumped_pos = new Vector3(mascot.default_root_posi_.x, mascot.default_root_posi_.y + distance, mascot.default_root_posi_.z);

            Vector3 from = is_up ? mascot.default_root_posi_ : jumped_pos;
            Vector3 to = is_up ? jumped_pos : mascot.default_root_posi_;

            float rate = 0.0f;
            float timer = 0;

            while (true) {
                if (is_break()) {
                    yield break;
                }

                if (timer >= half_time_jump) {
                    break;
                }

                if (is_up) {
                    // The curve output is clamped to 0 to 1, so an overshooting curve cannot carry
                    // the root past either end.
                    rate = Mathf.Clamp01(animation_.jump_up_curve_.Evaluate(timer / half_time_jump));
                }
                else {
                    rate = Mathf.Clamp01(animation_.jump_down_curve_.Evaluate(timer / half_time_jump));
                }

                mascot.root_trans_.localPosition = Vector3.Lerp(from, to, rate);

                timer += Time.deltaTime;

                yield return null;
            }

            yield break;
        }

        /// <summary>
        /// アバターのアニメーションを開始するかチェック
        /// </summary>
        /// <param name="mascot"></param>
        public void CheckStartAnimation(MascotParams mascot) {
            // Restarts only slots that are shown and have a loaded texture. A lower slot needs no
            // stop first, because the new MascotAnimation bumps animation_idx_ and the older loop
            // exits.
            if (mascot == null || mascot.base_obj_ == null || !mascot.base_obj_.activeSelf || mascot.mascot_tex_ == null) {
                return;
            }

            if (mascot.mascot_type_ == MascotType.RightUpper || mascot.mascot_type_ == MascotType.LeftUpper) {
                mascot.push_idle_coroutine_ = null;
                mascot.push_idle_coroutine_ = UpperMascotIdleAnimation(mascot);
                StartCoroutine(mascot.push_idle_coroutine_); ;
            }
            else {
                StartCoroutine(MascotAnimation(mascot));                
            }
        }

        /// <summary>
        /// Button callback that only sets the flag; the running loop for that slot acts on it on a
        /// later frame. An unknown flag is logged and ignored.
        /// </summary>
        private void PushMascot(int in_flag) {
            MascotParams push_mascot = null;
		
            switch (in_flag) {
            case (int)MascotType.Right:
                push_mascot = mascot_params_r_;
                break;

            case (int)MascotType.Left:
                push_mascot = mascot_params_l_;
                break;

            case (int)MascotType.RightUpper:
                push_mascot = mascot_params_ru_;
                break;

            case (int)MascotType.LeftUpper:
                push_mascot = mascot_params_lu_;
                break;

            default:
                Debug.LogWarningFormat("Invalid flag({0})", in_flag);
                return;
            }

            push_mascot.is_commanded_jump_ = true;
        }

        /// <summary>
        /// Restarts animation for each slot that is still shown with a texture.
        /// </summary>
        private void OnEnable() {
            CheckStartAnimation(mascot_params_r_);
            CheckStartAnimation(mascot_params_l_);
            CheckStartAnimation(mascot_params_ru_);
            CheckStartAnimation(mascot_params_lu_);
        }

        /// <summary>
        /// Only the upper slots are reset here: their coroutines are stopped and the root returns
        /// to the local origin and unit scale that the bob uses. Lower slots keep their pose, which
        /// MascotAnimation resets when it restarts.
        /// </summary>
        private void OnDisable() {
            if (mascot_params_ru_ != null) {
                if (mascot_params_ru_.scale_animation_coroutine_ != null) {
                    StopCoroutine(mascot_params_ru_.scale_animation_coroutine_);
                    mascot_params_ru_.scale_animation_coroutine_ = null;
                }

                if (mascot_params_ru_.push_idle_coroutine_ != null) {
                    StopCoroutine(mascot_params_ru_.push_idle_coroutine_);
                    mascot_params_ru_.push_idle_coroutine_ = null;
                    // The position and scale are reset only when an idle loop existed, so a slot
                    // that never started one is left as it is.
                    mascot_params_ru_.root_trans_.localPosition = Vector3.zero;
                    mascot_params_ru_.root_trans_.localScale = Vector3.one;
                }
            }

            if (mascot_params_lu_ != null) {
                if (mascot_params_lu_.scale_animation_coroutine_ != null) {
                    StopCoroutine(mascot_params_lu_.scale_animation_coroutine_);
                    mascot_params_lu_.scale_animation_coroutine_ = null;
                }

                if (mascot_params_lu_.push_idle_coroutine_ != null) {
                    StopCoroutine(mascot_params_lu_.push_idle_coroutine_);
                    mascot_params_lu_.push_idle_coroutine_ = null;
                    mascot_params_lu_.root_trans_.localPosition = Vector3.zero;
                    mascot_params_lu_.root_trans_.localScale = Vector3.one;
                }
            }
        }

        /// <summary>
        /// For all four slots, drops the object references, destroys loaded textures and clears
        /// button delegates, then unloads unused assets and forces a collection. After this, a slot
        /// cannot be loaded or animated until its references are assigned again.
        /// </summary>
        public void Dispose() {
            MascotParams[] o_mascot_pair =
                new MascotParams[4] {
                    mascot_params_r_,
                    mascot_params_l_,
                    mascot_params_ru_,
                    mascot_params_lu_
                };

            List<MascotParams> all_mascots = new List<MascotParams>();
            foreach (var mascot in o_mascot_pair) {
                all_mascots.Add(mascot);
            }

            foreach (var mascot in all_mascots) {
                mascot.base_obj_ = null;
                mascot.root_trans_ = null;
                mascot.mascot_ui_tex_ = null;

                if (mascot.mascot_tex_ != null) {
                    Texture2D.Destroy(mascot.mascot_tex_);
                    mascot.mascot_tex_ = null;
                }

                if (mascot.button_mascot_ != null) {
                    mascot.button_mascot_.DelegateClear();
                    mascot.button_mascot_ = null;
                }
            }

            all_mascots.Clear();
            all_mascots = null;

            // クラス内で未使用アセット破棄、ガベージ回収
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
    }
}
