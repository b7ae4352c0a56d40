/*
 * Shows a number (held in a Common.SpriteNumber) that grows, rises and fades, then destroys its
 * own GameObject. PlayPop or PlayPopAction activates the object and starts a legacy Animation clip
 * that drives anim_tween_value_ along anima_curve_, and Update copies that value into the uniform
 * scale. About 0.15 s later an iTween MoveTo lifts the object. iTween calls LabelUpdate every
 * frame to fade the alpha, and calls End or EndAction when the move finishes. The setup methods
 * (SpriteInit, SetSpriteSize, SetNum and the others) pass straight through to the SpriteNumber and
 * are meant to be called before a pop.
 */
using UnityEngine;
using System.Collections;

namespace Academy
{
    namespace UI
    {
        public class SpriteNumPop : MonoBehaviour
        {
            [SerializeField]
            private Common.SpriteNumber sprite_num_ = null;

            /// <summary>
            /// Scales the 100-unit rise in both move methods; for example, 1.5 lifts the number 150
            /// local units, and a negative value moves it down.
            /// </summary>
            [SerializeField]
            private float vector = 1.0f;
            /// <summary>
            /// Only MoveStartAction divides by this; a value of 2 turns a life_time of 1 into a
            /// life_time_ of 0.5.
            /// </summary>
            [SerializeField]
            private float time_scale = 1.0f;
            /// <summary>
            /// LabelUpdate uses this twice: life_time_ divided by it is how long the alpha holds
            /// before fading, and it also multiplies the fade rate.
            /// </summary>
            [SerializeField]
            private float alpha_time_scale = 2.0f;
            [SerializeField]
            private AnimationCurve anima_curve_;
            /// <summary>
            /// Must stay public and keep this name, because the clip built in ScaleStart binds its
            /// curve to this field by name and Update reads it as the scale.
            /// </summary>
            public float anim_tween_value_ = 0;
            /// <summary>
            /// Fade length for the current pop, set by the move methods and read only by
            /// LabelUpdate.
            /// </summary>
            float life_time_ = 1;
            float alpha_ = 1.0f;
            Animation animation_ = new Animation();
            AnimationClip anima_clip_;

            /// <summary>
            /// Duration passed to iTween, and the base from which life_time_ is derived.
            /// </summary>
            private float life_time = 1;

            private float delay_ = 0;

            private float scale_motion_time_;

            private float delay_time;

            public void SetDepth(int depth)
            {
                sprite_num_.SetDepth(depth);
            }
            public void SpriteInit(int digit)
            {
                sprite_num_.Initialize(digit);
            }
            public void SetNum(int num)
            {
                sprite_num_.SetNum(num);
                // Resetting alpha to 1 means a number set again starts fully opaque before the
                // next fade.
                alpha_ = 1.0f;
                sprite_num_.SetAlpha(alpha_);
            }

            public void SetSpriteSize(int in_w, int in_h)
            {
                sprite_num_.SetSpriteSize(in_w, in_h);
            }
            public void AlignmentSprites()
            {
                sprite_num_.AlignmentSprites();
            }

            public void PlayPopAction()
            {
                // Invoke looks up MoveStartAction by its string name, so renaming that method
                // stops the rise without a compile error.
                this.gameObject.SetActive(true);
                ScaleStart();

                Invoke("MoveStartAction", 0.15f);
            }

            /// <summary>
            /// Same sequence as PlayPopAction, except that it finishes through End and leaves
            /// life_time_ unscaled.
            /// </summary>
            public void PlayPop()
            {
                this.gameObject.SetActive(true);
                ScaleStart();

                Invoke("MoveStart", 0.15f);
            }
            public void SetColor(Color color)
            {
                sprite_num_.SetColor(color);
            }

            public void SetSpriteName(string sprite_name){
                sprite_num_.SetSpriteName(sprite_name);
            }

            private void MoveStartAction()
            {
                // life_time_ sets only the fade timing, while the tween still lasts life_time:
                // with life_time 1, time_scale 2 and alpha_time_scale 2, the fade starts after
                // 0.25 s and the rise still takes 1 s.
                life_time_ = life_time / time_scale;
                Vector3 pos = transform.localPosition;
                Hashtable args = new Hashtable();
                args.Add("y", pos.y + 100 * vector);
                args.Add("alpha", 0);
                args.Add("time", life_time);
                args.Add("delay", delay_time);
                args.Add("islocal", true);
                // iTween sends the onupdate and oncomplete names as messages to the GameObject, so
                // LabelUpdate and EndAction must keep these exact names.
                args.Add("onupdate", "LabelUpdate");
                args.Add("oncomplete", "EndAction");
                args.Add("oncompletetarget", this.gameObject);
                args.Add("easetype", iTween.EaseType.easeOutCubic);

                iTween.MoveTo(this.gameObject, args);
            }

            private void MoveStart()
            {
                life_time_ = life_time;
                Vector3 pos = transform.localPosition;
                Hashtable args = new Hashtable();
                args.Add("y", pos.y + 100 * vector);
                args.Add("alpha", 0);
                args.Add("time", life_time);
                args.Add("delay", delay_time);
                args.Add("islocal", true);
                args.Add("onupdate", "LabelUpdate");
                args.Add("oncomplete", "End");
                args.Add("oncompletetarget", this.gameObject);
                args.Add("easetype", iTween.EaseType.easeOutCubic);

                iTween.MoveTo(this.gameObject, args);
            }

            private void ScaleStart()
            {
                // When no curve is assigned, nothing animates and anim_tween_value_ keeps its last
                // value, which Update keeps applying as the scale.
                if (anima_curve_ != null)
                {
                    // An Animation component is added only when the field fails Unity's object
                    // test, so later pops reuse the component already added.
                    if (!animation_)
                    {
                        animation_ = gameObject.AddComponent<Animation>();
                    }
                    anim_tween_value_ = 0;
                    anima_clip_ = new AnimationClip();
                    // A new legacy clip is built on every call; the legacy flag is set because the
                    // old Animation component plays it.
                    anima_clip_.legacy = true;

                    // The empty path targets this GameObject itself, and the curve drives this
                    // component's anim_tween_value_ field.
                    anima_clip_.SetCurve("", typeof(SpriteNumPop), "anim_tween_value_", anima_curve_);

                    //and finally when addClip is called the settings are parsed by unity and ready to use

                    animation_.AddClip(anima_clip_, "Move");
                    animation_.Play("Move");

                }
            }
            /// <summary>
            /// Tweens only the local x and y scale to 1 over scale_motion_time_, leaving z as it
            /// is.
            /// </summary>
            private void ScaleRemotion()
            {
                Hashtable arg = new Hashtable();
                arg.Add("x", 1);
                arg.Add("y", 1);
                arg.Add("time", scale_motion_time_);
                arg.Add("islocal", true);
                iTween.ScaleTo(this.gameObject, arg);
            }


            /// <summary>
            /// Resets the fade state, stops any iTween still on the object and destroys it, so each
            /// pop ends its GameObject.
            /// </summary>
            private void EndAction()
            {
                alpha_ = 1.0f;
                delay_ = 0;
                iTween.Stop(gameObject);
                Object.Destroy(this.gameObject);
            }

            private void End()
            {
                alpha_ = 1.0f;
                delay_ = 0;
                iTween.Stop(gameObject);
                Object.Destroy(this.gameObject);
            }

            private void LabelUpdate()
            {
                delay_ += Time.deltaTime;
                // delay_ adds up the frame times; with life_time_ 1 and alpha_time_scale 2, the
                // alpha stays at 1 for the first 0.5 s of updates.
                if (delay_ < life_time_ / alpha_time_scale) return;
                // The (alpha_ + 1) factor makes the fade fastest while the number is opaque: at
                // alpha 1 it falls 4 per second (with life_time_ 1 and scale 2), near 0 about 2
                // per second. Nothing clamps the value at 0.
                alpha_ -= Time.deltaTime * alpha_time_scale / life_time_ * (alpha_ + 1);
                sprite_num_.SetAlpha(alpha_);
            }

            // Update is called once per frame
            void Update()
            {

                // Runs every frame, so any other change to localScale is replaced by the animated
                // value.
                Vector3 anima_val = Vector3.one * anim_tween_value_;
                transform.localScale = anima_val;
            }

            public void SetBattleScene(bool _is_battle, bool _is_check)
            {
                // Does nothing when no SpriteNumber is assigned.
                if (sprite_num_)
                {
                    sprite_num_.is_battle = _is_battle;
                    sprite_num_.is_check = _is_check;
                }
            }

            public bool GetSpriteCheck()
            {
                // Returns false without calling CheckSpriteName when sprite_num_ is missing.
                return (sprite_num_ && sprite_num_.CheckSpriteName());
            }
        }

    }

}
