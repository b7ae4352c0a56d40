/*
 * Tests the list spring and the scale and move curve animations by building each component on a
 * new GameObject and advancing frames through EngineLoop.RunFrame. Each test then checks the final
 * positions, scales and end callbacks. The spring tests build their panels with MakeSpringPanel.
 * The curve tests put curves and targets into private fields by name with BattleWorld.SetField,
 * then chain two plays through the end callback.
 */
using System.Collections.Generic;
using UnityEngine;
using Academy.Common;
using Xunit;

namespace Academy.Tests
{
    /// <summary>
    /// Rules of the screen classes, driven through the engine stand-in's frame loop.
    /// </summary>
    public class ScreenTests
    {
        /// <summary>
        /// The UIPanel is added next to the spring so that tests can read its clipOffset, and the
        /// range is set before the start position.
        /// </summary>
        static CustomSpringPanel MakeSpringPanel(float in_y, float in_scroll_max)
        {
            GameObject go = new GameObject("list");
            go.AddComponent<UIPanel>();
            CustomSpringPanel spring = go.AddComponent<CustomSpringPanel>();
            spring.scroll_max = in_scroll_max;
            go.transform.localPosition = new Vector3(0f, in_y, 0f);
            return spring;
        }

        /// <summary>
        /// Each RunFrame call is one frame, and the counts passed in give springs and curves room
        /// to settle.
        /// </summary>
        static void RunFrames(int in_count)
        {
            for (int i = 0; i < in_count; i++)
            {
                EngineLoop.RunFrame();
            }
        }

        [Fact]
        public void SpringPanelPullsAListDraggedPastAnEndBackToIt()
        {
            // The top list starts 100 below 0, and the bottom one starts 100 past its range of
            // 500, so each should be pulled back by 100.
            CustomSpringPanel top = MakeSpringPanel(-100f, 500f);
            CustomSpringPanel bottom = MakeSpringPanel(600f, 500f);

            RunFrames(300);

            Assert.Equal(0f, top.transform.localPosition.y);
            Assert.Equal(500f, bottom.transform.localPosition.y);
            // The clip offset moves against the panel, so the same rows stay in view.
            Assert.Equal(-100f, top.GetComponent<UIPanel>().clipOffset.y, 3);
            Assert.Equal(100f, bottom.GetComponent<UIPanel>().clipOffset.y, 3);
        }

        [Fact]
        public void SpringPanelLeavesAListInsideItsRangeAndTreatsANegativeRangeAsNone()
        {
            CustomSpringPanel inside = MakeSpringPanel(200f, 500f);
            // A range of -30 is expected to become 0, which leaves 0 as the only resting place, so
            // a list at 50 springs back to 0.
            CustomSpringPanel short_list = MakeSpringPanel(50f, -30f);

            RunFrames(300);

            Assert.Equal(200f, inside.transform.localPosition.y);
            Assert.Equal(0f, inside.GetComponent<UIPanel>().clipOffset.y);
            Assert.Equal(0f, short_list.scroll_max);
            Assert.Equal(0f, short_list.transform.localPosition.y);
        }

        [Fact]
        public void CurveAnimationsPlayTheAnimationTheirEndCallbackStarts()
        {
            // The curve climbs from 0 to 1 by time 0.1, so 30 frames should leave time for both
            // chained plays.
            AnimationCurve curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.1f, 1f));

            ScaleCurveAnimation scale = new GameObject("scale").AddComponent<ScaleCurveAnimation>();
            BattleWorld.SetField(scale, "scale_curve_data_list_", new List<ScaleCurveAnimation.ScaleCurveData>
            {
                new ScaleCurveAnimation.ScaleCurveData { animation_ = curve, scale_point_ = new Vector3(2f, 2f, 1f) },
                new ScaleCurveAnimation.ScaleCurveData { animation_ = curve, scale_point_ = new Vector3(3f, 3f, 1f) },
            });
            scale.transform.localScale = Vector3.one;
            bool scale_ended = false;
            // Index 0 ends by starting index 1, and scale_ended is set only when that second play
            // ends.
            scale.PlayScaleAimation(0, () => scale.PlayScaleAimation(1, () => scale_ended = true));

            MoveCurveAnimation move = new GameObject("move").AddComponent<MoveCurveAnimation>();
            BattleWorld.SetField(move, "animation_", curve);
            // The chained move should end on the second point, (100, 200, 0).
            BattleWorld.SetField(move, "point_list_", new List<Vector3> { new Vector3(100f, 0f, 0f), new Vector3(100f, 200f, 0f) });
            bool move_ended = false;
            move.StartAnimation(0, () => move.StartAnimation(1, () => move_ended = true));

            RunFrames(30);

            // Switched off at once, the second scale would still snap to its target but never end.
            Assert.True(scale_ended);
            Assert.Equal(new Vector3(3f, 3f, 1f), scale.transform.localScale);
            Assert.True(move_ended);
            Assert.Equal(new Vector3(100f, 200f, 0f), move.transform.localPosition);
        }
    }
}
