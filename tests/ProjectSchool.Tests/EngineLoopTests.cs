using System.Reflection;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using Xunit;

// The engine stand-in and the framework keep global state (the frame loop, singletons): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProjectSchool.Tests
{
    public class EngineLoopTests
    {
        [Fact]
        public void BlackFadeOverlayFollowsTheFadeOverFramesUntilDestroyed()
        {
            var go = new GameObject("BlackFade");
            go.SetActive(false);
            var group = go.AddComponent<CanvasGroup>();
            var ui = go.AddComponent<BlackFadeUI>();
            typeof(BlackFadeUI).GetField("canvasGroup", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ui, group);
            // Awake runs on activation and takes the manager's state: a finished fade-out at 1.
            go.SetActive(true);
            Assert.False(group.blocksRaycasts);
            Assert.Equal(1f, group.alpha);

            var done = false;
            // The fade coroutine runs to its first yield at once: the overlay blocks and starts at 0.
            BlackFadeManager.Instance.FadeIn(0.5f, () => done = true);
            Assert.True(group.blocksRaycasts);
            Assert.Equal(0f, group.alpha);
            for (int i = 0; i < 3; i++) EngineLoop.Step(0.1f);
            Assert.InRange(group.alpha, 0.1f, 0.9f);
            Assert.False(done);
            for (int i = 0; i < 3; i++) EngineLoop.Step(0.1f);
            Assert.Equal(1f, group.alpha);
            Assert.True(done);

            Object.Destroy(go);
            EngineLoop.Step(0.1f);
            Assert.True(go == null);
            BlackFadeManager.Instance.FadeOut(0);
            Assert.Equal(1f, group.alpha);
        }
    }
}
