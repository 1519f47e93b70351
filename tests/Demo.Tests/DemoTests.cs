/*
 * Checks the demo's song clock, camera cuts, post-processing values and which level each scene
 * shows, by reading back the effect parameters the scenes set. Most tests use a demo that exits
 * after its first update, so its device and content are ready. They build one scene over a time
 * range and step song and scene together to a chosen second.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

// The demo's state (song, render targets, SSAO settings) is static, as the scenes read it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cubicle.Tests
{
    public class DemoTests
    {
        /// <summary>A demo that has loaded its content and exited on its first frame.</summary>
        class LoadedDemo : Demo
        {
            /// <summary>
            /// Exit ends Run after this first update, so the demo has loaded its content without
            /// playing the timeline.
            /// </summary>
            protected override void Update(GameTime gameTime) { Exit(); }
        }

        static Demo Loaded()
        {
            Demo demo = new LoadedDemo();
            // Run returns once Exit has been called; the tests then build scenes on this demo's
            // device and content.
            demo.Run();
            return demo;
        }

        static void PlayAt(Scene scene, float seconds)
        {
            // The song goes first because scenes read its static position, so the scene sees the
            // same second it is drawn at.
            Demo.Song.Update(seconds);
            scene.Update(seconds);
            scene.Draw();
        }

        static EffectParameter Parameter(Demo demo, string model, string name)
        {
            // A content manager hands back the same asset for a repeated name, so this is the
            // parameter the scene's draw writes.
            return demo.Content.Load<Model>(model).Meshes[0].Effects[0].Parameters[name];
        }

        [Fact]
        public void PlaysTheWholeTimelineAndExits()
        {
            new Demo().Run();
            // The timeline ends at 97.5 s; the last update may run past it by at most one 60 Hz
            // frame.
            Assert.InRange(Demo.Song.Position.Seconds, 97.5f, 97.5f + 1 / 60f);
        }

        [Fact]
        public void SongCountsBarsAndBeatsAt128BeatsAMinute()
        {
            Demo.Song.Update(7.5f);
            // The expected values fit 128 beats a minute and four beats a bar, a bar of 1.875 s:
            // 7.5 s is exactly 4 bars, and 16.2 s is 8.64 bars, bar 8 with 2.56 beats in, so beat
            // 2.
            Assert.Equal((4, 0), (Demo.Song.Position.Bar, Demo.Song.Position.Beat));
            Demo.Song.Update(16.2f);
            Assert.Equal((8, 2), (Demo.Song.Position.Bar, Demo.Song.Position.Beat));
            Assert.Equal(16.2f, Demo.Song.Position.Seconds);
        }

        [Fact]
        public void FirstSceneCutsToTheNextCameraOnEvenBeatsFromBar8()
        {
            Demo demo = Loaded();
            FirstScene scene = new FirstScene(0, 30, demo.GraphicsDevice, demo.Content);
            EffectParameter view = Parameter(demo, "models/ball", "View");
            Matrix camera2 = Matrix.CreateLookAt(new Vector3(0, 0, 20), Vector3.Zero, Vector3.UnitY);

            PlayAt(scene, 15.5f); // bar 8, beat 1
            Assert.NotEqual(camera2, view.Value);
            PlayAt(scene, 16f);   // beat 2: cut
            Assert.Equal(camera2, view.Value);
            PlayAt(scene, 16.5f); // beat 3: no cut
            Assert.Equal(camera2, view.Value);
            PlayAt(scene, 16.9f); // bar 9, beat 0: back to the first camera
            Assert.NotEqual(camera2, view.Value);
        }

        [Fact]
        public void TunnelScenePostProcessesWithItsSettings()
        {
            Demo demo = Loaded();
            TunnelScene scene = new TunnelScene(30, 45, demo.GraphicsDevice, demo.Content);
            Effect ssao = demo.Content.Load<Effect>("effects/ssao");
            Effect blur = demo.Content.Load<Effect>("effects/gaussianblur");

            PlayAt(scene, 31f);
            Assert.Equal(130f + (float)Math.Sin(4) * 60, ssao.Parameters["g_intensity"].Value);
            float[] weights = (float[])blur.Parameters["SampleWeights"].Value;
            Assert.Equal(1f, weights.Sum(), 5);
            // The weights are symmetric about index 7, the centre tap, and a centre below 0.99
            // shows the other taps carry real blur.
            Assert.True(weights[7] < 0.99f && weights[6] == weights[8]);
            // The last pass is the vertical one over the 720 lines of the full-size target.
            Assert.Equal(3f / 720, ((Vector2[])blur.Parameters["SampleOffsets"].Value)[10].Y, 6);

            PlayAt(scene, 30f); // no radial length, so no blur
            Assert.Equal(1f, ((float[])blur.Parameters["SampleWeights"].Value)[7]);
        }

        [Theory]
        [InlineData(47.4f, true, false)]  // bar 25, beat 1
        [InlineData(47.9f, false, true)]  // bar 25, beat 2
        [InlineData(51.6f, true, false)]  // bar 27, beat 2
        [InlineData(57f, false, true)]    // bar 30
        public void Tunnel2SceneShowsOneLevelByBarAndBeat(float seconds, bool first, bool second)
        {
            Demo demo = Loaded();
            Tunnel2Scene scene = new Tunnel2Scene(45, 60, demo.GraphicsDevice, demo.Content);
            EffectParameter firstModel = Parameter(demo, "models/ball", "Model");
            EffectParameter secondModel = Parameter(demo, "models/ring", "Model");
            // Both Model parameters start all zero, so a non-zero value afterwards means the scene
            // drew that model in this frame.
            firstModel.SetValue(new Matrix());
            secondModel.SetValue(new Matrix());

            PlayAt(scene, seconds);
            Assert.Equal(first, !new Matrix().Equals(firstModel.Value));
            Assert.Equal(second, !new Matrix().Equals(secondModel.Value));
        }
    }
}
