/*
 * Plays a two-phase fade on a UI texture through a shader material. FadePlay first calls
 * Initialization, which points the texture and material at the given image, sets the shader's
 * "value", "squares" and color properties, and turns the panel on. It then raises the shader's
 * "value" property from 0 to 1 and lowers it back to 0, each half lasting about time_ seconds.
 * Every new value goes through UpdateFadeValue, which writes it to the material and refreshes the
 * panel.
 */
using UnityEngine;
using System.Collections;
using System;

namespace Academy.ArcanaBattle
{
    public class BossArcanaFade : MonoBehaviour
    {
        const string MATERIAL_VALUE   = "value";
        const string MATERIAL_SQUARES = "squares";

        const string MATERIAL_NOISEOLOR = "_NoiseColor";
        const string MATERIAL_COLOR = "_Color";

        [SerializeField]
        private UIPanel panel_;
        [SerializeField]
        private UITexture fade_texture_;
        [SerializeField]
        private int squares_ = 200;
        [SerializeField]
        private float time_ = 0.1f;
        [SerializeField]
        private Color noise_color_;

        private float value_ = 0f;
        private Material material_;

        /// <summary>
        /// Coroutine lasting roughly 2 * time_ seconds. With time_ = 0.1, after 0.05 s diff is 0.5
        /// and SmoothStep returns 0.5. Because SmoothStep clamps its input, value_ reaches exactly
        /// 1 once 0.1 s has passed, which ends the first loop.
        /// </summary>
        public IEnumerator FadePlay(Texture in_texture, int in_texture_w, int in_texture_h, Action in_end)
        {
            Initialization(in_texture, in_texture_w, in_texture_h);
            float start_time = Time.timeSinceLevelLoad;
            while (value_ < 1f)
            {
                var l_t = (Time.timeSinceLevelLoad - start_time);
                var diff = l_t / time_;
                value_ = Mathf.SmoothStep(0f, 1f, diff);
                UpdateFadeValue();
                yield return null;
            }

            // The shader color changes from the clear value set in Initialization to white only
            // after the rise is complete, so the descent runs with the new color.
            material_.SetColor(MATERIAL_COLOR, Color.white);

            // Restarting the clock gives the descent its own full time_; without it, diff would
            // already be at least 1 and the second loop would end after one frame.
            start_time = Time.timeSinceLevelLoad;
            while (value_ > 0f)
            {
                var l_t = (Time.timeSinceLevelLoad - start_time);
                var diff = l_t / time_;
                value_ = Mathf.SmoothStep(1f, 0f, diff);
                UpdateFadeValue();
                yield return null;
            }

            // The panel is switched off only when a callback was supplied, after the callback has
            // run.
            if(in_end != null){
                in_end();
                panel_.enabled = false;
            }
        }

        private void Initialization(Texture in_texture, int in_texture_w, int in_texture_h)
        {
            panel_.enabled = true;
            value_ = 0f;
            // A material is created from the shader only when the texture has none; later calls
            // reuse that material.
            if (fade_texture_.material == null)
            {
                fade_texture_.material = new UnityEngine.Material(Shader.Find("Academy/Noise Monochrome Squares"));
            }

            fade_texture_.mainTexture = in_texture;
            fade_texture_.material.mainTexture = in_texture;
            material_ = fade_texture_.material;
            material_.mainTexture = fade_texture_.mainTexture;
            fade_texture_.SetDimensions(in_texture_w, in_texture_h);
            material_.SetFloat(MATERIAL_VALUE, value_);
            material_.SetInt(MATERIAL_SQUARES, squares_);
            material_.SetColor(MATERIAL_NOISEOLOR, noise_color_);
            material_.SetColor(MATERIAL_COLOR, Color.clear);
            panel_.Refresh();
            UpdateFadeValue();
        }

        private void UpdateFadeValue()
        {
            material_.SetFloat(MATERIAL_VALUE, value_);
            panel_.Refresh();
        }
    }
}
