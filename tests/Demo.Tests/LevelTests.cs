/*
 * Checks the level runtime: loading a level from XML content and pushing its camera and light into
 * the shaders, and key curves interpolating and extrapolating by kind. It also checks objects,
 * cameras and point lights taking their curve values, drawing with a technique per mesh or its
 * SSAO variant, a model playing its clip, and the XML content reader refusing a payload that is
 * not a string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XSIXNARuntime;
using Xunit;

namespace Cubicle.Tests
{
    public class LevelTests
    {
        [Fact]
        public void LevelLoadsItsCamerasModelsAndLights()
        {
            Demo demo = new Demo();
            XSIScene level = new XSIScene(demo.Content.Load<XmlDocument>("Levels/Pallo2"), 0, 5000, demo.Content);
            level.SetActiveCameraByName = "Camera2";
            level.Update(0);
            // Update, then Draw with no technique name, is enough to fill the shared ball effect's
            // camera and light parameters.
            level.Draw(null);

            Effect effect = demo.Content.Load<Model>("models/ball").Meshes[0].Effects[0];
            Assert.Equal(Matrix.CreateLookAt(new Vector3(0, 0, 20), Vector3.Zero, Vector3.UnitY), effect.Parameters["View"].Value);
            Assert.Equal(new Vector4(10, 20, 30, 1), ((Vector4[])effect.Parameters["LightPositions"].Value)[0]);
            Assert.Equal((25, 4), (level.Rate, level.Out));
        }

        /// <summary>
        /// The keys sit at frames 0, 10 and 20 with values 0, 10 and 5; the last four numbers of
        /// each row read as in and out tangents, as the cubic and linear-extrapolation cases trace.
        /// </summary>
        static readonly float[,] keys = { { 0, 0, -1, 0, 10 / 3f, 0 }, { 10, 10, -10 / 3f, 0, 10 / 3f, 0 }, { 20, 5, -10 / 3f, 0, 2, -1 } };

        [Theory]
        [InlineData(1, 1, 5, 0)]         // constant
        [InlineData(2, 1, 5, 5)]         // linear
        [InlineData(3, 1, 2.5, 1.5625)]  // cubic, through flat tangents
        [InlineData(2, 1, 25, 5)]        // constant extrapolation holds the last key
        [InlineData(2, 2, 25, 2.5)]      // linear extrapolation follows the last key's tangent
        [InlineData(2, 3, 25, 5)]        // periodic
        [InlineData(2, 4, 25, 10)]       // periodic relative adds each cycle's rise
        [InlineData(2, 4, -5, 2.5)]      // and takes it off before the first key
        public void CurveInterpolatesAndExtrapolatesByItsKind(int interpolation, int extrapolation, double frame, float expected)
        {
            Curve curve = new Curve("posx", interpolation, extrapolation, keys);
            // Frames become seconds at 25 a second. For example, cubic at frame 2.5 is a quarter
            // of the way from 0 to 10 with flat tangents: 10 × (3·0.25² − 2·0.25³) = 1.5625.
            // Linear extrapolation at frame 25 follows the last key's out tangent of −1 per 2
            // frames: 5 − 2.5 = 2.5. Periodic relative at frame −5 maps to frame 15, 7.5, less one
            // cycle's rise of 5, giving 2.5.
            Assert.Equal(expected, curve.CalculateCurve(frame / 25, 25), 3);
        }

        [Fact]
        public void CurvesTurnObjectsInDegreesLoopingTheLevel()
        {
            Object box = new Object();
            box.CurveList.Add(new Curve("roty", 2, 1, new float[,] { { 0, 0, 0, 0, 0, 0 }, { 25, 90, 0, 0, 0, 0 } }));
            XSIScene level = new XSIScene(new LinkedList<Object>(new[] { box }), new XSISASContainer(), 0, 2, 0, 100, 25);

            level.Update(2.5f); // 0.5 s into the second loop of 2 s: frame 12.5, 45 degrees
            // The curve is in degrees and the rotation in radians: 45 degrees is π/4.
            Assert.Equal(MathHelper.Pi / 4, box.Rotation.Y, 5);
        }

        [Fact]
        public void CameraLooksAtItsInterestRolledAndKeepsItsFovInRange()
        {
            Object eye = new Object { Position = new Vector3(0, 0, 10) };
            Camera camera = new Camera("Camera", Vector3.Zero, Vector3.Zero, eye, new Object(), 90, 90, 1);
            Vector3 above = Vector3.Transform(Vector3.UnitY, camera.View());
            // The point one unit above the eye lands 10 in front of the camera and 1 to its side,
            // the up direction turned a quarter turn by the roll.
            Assert.True(Vector3.Distance(new Vector3(1, 0, -10), above) < 1e-4f, above.ToString());
            // M22 is the cotangent of half the vertical field of view, so 1 means 90 degrees.
            Assert.Equal(1f, camera.Projection().M22, 5);

            camera.CurveList.Add(new Curve("fov", 1, 1, new float[,] { { 0, 180, 0, 0, 0, 0 } }));
            camera.Update(0, 25);
            // A curve asking for 180 degrees is held at 179, short of the straight angle a
            // perspective projection can't take.
            Assert.Equal(179f, camera.Fov);
        }

        [Fact]
        public void PointLightColourCurvesReachTheShaderTimesIntensity()
        {
            PointLight light = new PointLight("Light", Vector3.Zero, Vector4.One, 2);
            light.CurveList.Add(new Curve("red", 1, 1, new float[,] { { 0, 0.25f, 0, 0, 0, 0 } }));
            light.Update(0, 25);
            // The red curve sets red to 0.25, and every channel, alpha included, is scaled by the
            // intensity 2.
            Assert.Equal(new Vector4(0.5f, 2, 2, 2), light.pl.Color);
        }

        [Fact]
        public void DrawingALevelSetsEachMeshsTechniqueAndValues()
        {
            Demo demo = new Demo();
            XSIScene level = new XSIScene(demo.Content.Load<XmlDocument>("Levels/ScifiRoom1"), 0, 5000, demo.Content);
            List<Effect> effects = new[] { "models/room", "models/ball" }
                .SelectMany(model => demo.Content.Load<Model>(model).Meshes).SelectMany(mesh => mesh.Effects).ToList();
            level.SetActiveCameraByName = "Camera2";
            level.Update(0);

            level.Draw(null);
            // Names run over the room's meshes, then the ball's, in mesh and effect order; Draw
            // with "ssao" moves each one to its SSAO variant.
            Assert.Equal(new[] { "spherical3", "Skinned", "spherical", "spherical2", "spherical4" },
                         effects.Select(effect => effect.CurrentTechnique.Name));
            level.Draw("ssao");
            Assert.Equal(new[] { "ssaoDynamic2", "ssao", "ssaoDynamic", "ssaoDynamic2", "ssaoDynamic3" },
                         effects.Select(effect => effect.CurrentTechnique.Name));

            EffectParameterCollection room = effects[1].Parameters;
            Assert.Equal(Matrix.CreateLookAt(new Vector3(15, 5, 15), Vector3.UnitY, Vector3.UnitY), room["View"].Value);
            Assert.Equal(Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), 16 / 9f, .1f, 1000), room["Projection"].Value);
            Assert.Equal(Matrix.Identity, room["Model"].Value);
            Assert.Equal(0f, room["g_time"].Value);
            Matrix[] bones = (Matrix[])room["Bones"].Value;
            // The skin has one bone, and at time 0 its skinning matrix, the bind pose inverse
            // times the animated absolute transform, carries no translation.
            Assert.Equal(0f, Vector3.Distance(Vector3.Zero, bones.Single().Translation), 5);
        }

        [Fact]
        public void CustomModelPlaysItsClipWrappedPastItsDuration()
        {
            Demo demo = new Demo();
            CustomModel model = new CustomModel("models/room", "default_animation", demo.Content, new List<string>(), false, 1f);
            Model room = demo.Content.Load<Model>("models/room");
            XSIAnimationContent clip = ((XSIAnimationData)room.Tag).RuntimeAnimationContentDictionary["default_animation"];

            model.Update(4500, 25); // 500 ms into the 2000 ms clip: the arm halfway up from 1 to 3
            Assert.Equal(TimeSpan.FromMilliseconds(500), clip.CurrentTime);
            // M42 is the bone's local Y translation, which the clip's channel blends into the
            // bone.
            Assert.Equal(2f, room.Bones[1].Transform.M42, 4);

            clip.Loop = false;
            model.Update(4500, 25); // past the end of a clip that doesn't loop: the last key holds
            // With Loop off, the time is not wrapped, and past the last key the channel holds that
            // key, whose height is 1.
            Assert.Equal(TimeSpan.FromMilliseconds(4500), clip.CurrentTime);
            Assert.Equal(1f, room.Bones[1].Transform.M42, 4);
        }

        class Probe : XmlReader
        {
            /// <summary>
            /// Exposes the reader's protected read so the test can feed it a stream.
            /// </summary>
            public XmlDocument ReadFrom(Stream stream) { return Read(new ContentReader(stream), null); }
        }

        [Fact]
        public void XmlReaderRefusesAPayloadThatIsNotAString()
        {
            MemoryStream payload = new MemoryStream();
            new BinaryFormatter().Serialize(payload, new List<string> { "<scene/>" });
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            // The payload is a formatter-serialized list of strings rather than a string, written
            // after its byte length as an int.
            writer.Write((int)payload.Length);
            writer.Write(payload.ToArray());
            stream.Position = 0;

            // The reader rejects the list with a SerializationException instead of returning a
            // document.
            Assert.Throws<SerializationException>(() => new Probe().ReadFrom(stream));
        }
    }
}
