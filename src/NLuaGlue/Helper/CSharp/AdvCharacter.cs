/*
 * Wraps one story character for scripts and keeps no state beyond the target reference. Most
 * members pass straight through to the target. SetPosition and SetScale write its transform
 * directly. Fade can defer itself through a coroutine that runs on the target's own MonoBehaviour.
 */
using System.Collections;
using UnityEngine;

namespace NLuaHelper.CSharp
{
    /// <summary>
    /// A story character as scripts use it (NLuaGlue.CSharp.AdvCharacter); each call goes on to
    /// Academy.Story.AdvCharacter.
    /// </summary>
    public class AdvCharacter
    {
        private Academy.Story.AdvCharacter target_;

        public AdvCharacter (Academy.Story.AdvCharacter target) {
            target_ = target;
        }

        public bool busy { get { return target_.busy; } }
        public string character_name { get { return target_.character_name; } }
        public bool exist_sprite { get { return target_.exist_sprite; } }

        public bool visible {
            get { return target_.visible; }
            set { target_.visible = value; }
        }

        public Color color {
            get { return target_.sprite_color; }
            // Writes go through SetColor and SetAlpha rather than the fields the getters read, so
            // the target applies the change itself.
            set { target_.SetColor (value); }
        }

        public float alpha {
            get { return target_.sprite_alpha; }
            set { target_.SetAlpha (value); }
        }

        public void Destroy () {
            // Unity destroys the object at the end of the frame. This wrapper still holds the
            // reference afterwards, so later calls reach a destroyed component.
            Object.Destroy (target_.gameObject);
        }

        public void SetPosition (Vector2 position) {
            // Only x and y come from the script and the current local z is kept, so z 5 with (1,
            // 2) gives (1, 2, 5).
            Vector3 pos = target_.transform.localPosition;
            pos.x = position.x;
            pos.y = position.y;
            target_.transform.localPosition = pos;
        }

        public void SetScale (float scale) {
            // The scale is uniform on all three axes: 0.5 gives (0.5, 0.5, 0.5).
            target_.transform.localScale = Vector3.one * scale;
        }

        public void SetPoseData (string pose_name) { target_.SetPoseData (pose_name); }
        public void SetAutoPoseData (string pose_name_pre, string pose_name, float sec) { target_.SetAutoPoseData (pose_name_pre, pose_name, sec); }
        public void SetPriority (int priority) { target_.SetPriority (priority); }
        public int GetPriority () { return target_.GetPriority (); }

        /// <summary>
        /// Fades from the current alpha to alpha over fade_sec, after delay_sec.
        /// </summary>
        public void Fade (float alpha, float delay_sec, float fade_sec) {
            // A delay of zero or less fades at once. A positive delay starts DelayFade on the
            // target, so the wait stops if the target's GameObject is destroyed or deactivated.
            if (delay_sec > 0f) {
                target_.StartCoroutine (DelayFade (alpha, delay_sec, fade_sec));
                return;
            }
            target_.Fade (target_.sprite_alpha, alpha, fade_sec);
        }

        private IEnumerator DelayFade (float alpha, float delay_sec, float fade_sec) {
            yield return new WaitForSeconds (delay_sec);
            // The start alpha is read after the wait, not when Fade was called, so any alpha
            // change made during the delay becomes the fade's starting point.
            target_.Fade (target_.sprite_alpha, alpha, fade_sec);
        }

        public void Move (Vector2 position, float time) { target_.MoveTo (position, time); }
        public void MoveAdd (Vector2 amount, float time) { target_.MoveAdd (amount, time); }
        public void StopMove () { target_.StopMove (); }
        public void Shake (int shake_type, float power, float time) { target_.Shake (shake_type, power, time); }
        public void EnabledShader (bool enabled) { target_.SetMaterial (enabled); }
        public void SetOverlay (Color overlay) { target_.SetOverlay (overlay); }
    }
}
