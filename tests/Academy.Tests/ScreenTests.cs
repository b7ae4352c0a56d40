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
        /// Builds a list whose local y is its scroll position, with scroll_max as the far end of
        /// its range, as the tests below use it: -100 lies past the start at 0, and 600 lies past
        /// the end at 500.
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
            CustomSpringPanel top = MakeSpringPanel(-100f, 500f);
            CustomSpringPanel bottom = MakeSpringPanel(600f, 500f);

            // 300 frames let the spring settle fully, because the positions below are compared
            // exactly.
            RunFrames(300);

            Assert.Equal(0f, top.transform.localPosition.y);
            Assert.Equal(500f, bottom.transform.localPosition.y);
            // The clip offset moves against the panel, so the same rows stay in view.
            Assert.Equal(-100f, top.GetComponent<UIPanel>().clipOffset.y, 3);
            // Pulling 600 back to 500 moves the panel by -100, so the clip offset moves by +100.
            Assert.Equal(100f, bottom.GetComponent<UIPanel>().clipOffset.y, 3);
        }

        [Fact]
        public void SpringPanelLeavesAListInsideItsRangeAndTreatsANegativeRangeAsNone()
        {
            CustomSpringPanel inside = MakeSpringPanel(200f, 500f);
            // A negative scroll_max is stored as 0, so a list at 50 is past the end and is pulled
            // to 0.
            CustomSpringPanel short_list = MakeSpringPanel(50f, -30f);

            RunFrames(300);

            Assert.Equal(200f, inside.transform.localPosition.y);
            Assert.Equal(0f, inside.GetComponent<UIPanel>().clipOffset.y);
            Assert.Equal(0f, short_list.scroll_max);
            Assert.Equal(0f, short_list.transform.localPosition.y);
        }
    }
}
