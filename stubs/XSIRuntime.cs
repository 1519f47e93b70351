// Stand-in for the XSI (Softimage) runtime for XNA (namespace XSIXNARuntime): the shader
// container that hands camera and light values to effects, and the animation clips that a model's
// content carries, played into its bones and skinning matrices.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace XSIXNARuntime
{
    public class XSISASPointLight
    {
        public Vector4 Position;
        public Vector4 Color;
    }

    public class XSISASCamera
    {
        public Vector4 Position;
    }

    public class XSISASContainer
    {
        public Matrix View = Matrix.Identity;
        public Matrix Projection = Matrix.Identity;
        public Matrix ViewProjection = Matrix.Identity;
        public XSISASCamera Camera = new XSISASCamera();
        public List<XSISASPointLight> PointLights = new List<XSISASPointLight>();

        public void ComputeViewAndProjection()
        {
            ViewProjection = View * Projection;
        }

        /// <summary>Sets the parameter when its name is a value this container holds.</summary>
        public void SetEffectParameterValue(EffectParameter parameter)
        {
            switch (parameter.Name)
            {
                case "View": parameter.SetValue(View); break;
                case "Projection": parameter.SetValue(Projection); break;
                case "ViewProjection": parameter.SetValue(ViewProjection); break;
                case "CameraPosition": parameter.SetValue(Camera.Position); break;
                case "LightPositions": parameter.SetValue(PointLights.Select(light => light.Position).ToArray()); break;
                case "LightColors": parameter.SetValue(PointLights.Select(light => light.Color).ToArray()); break;
            }
        }
    }

    public class XSIAnimationChannel
    {
        /// <summary>The bone's local transform keyed by time.</summary>
        internal SortedList<TimeSpan, Matrix> Keys = new SortedList<TimeSpan, Matrix>();
        internal ModelBone Bone;

        /// <summary>
        /// Blends the keyed pose at that time (interpolated between keys, held past the ends) into
        /// the bone's transform.
        /// </summary>
        public void PlayBack(TimeSpan time, float blend)
        {
            int next = 0;
            while (next < Keys.Count && Keys.Keys[next] < time) next++;
            Matrix pose;
            if (next == 0) pose = Keys.Values[0];
            else if (next == Keys.Count) pose = Keys.Values[next - 1];
            else
            {
                double amount = (time - Keys.Keys[next - 1]) / (Keys.Keys[next] - Keys.Keys[next - 1]);
                pose = Matrix.Lerp(Keys.Values[next - 1], Keys.Values[next], (float)amount);
            }
            Bone.Transform = Matrix.Lerp(Bone.Transform, pose, blend);
        }
    }

    public class XSIAnimationContent
    {
        public bool Loop;
        public TimeSpan Duration;
        public TimeSpan CurrentTime;
        /// <summary>By bone name.</summary>
        public Dictionary<string, XSIAnimationChannel> Channels = new Dictionary<string, XSIAnimationChannel>();

        public void BindModelBones(Model model)
        {
            foreach (KeyValuePair<string, XSIAnimationChannel> channel in Channels)
                channel.Value.Bone = model.Bones.Find(bone => bone.Name == channel.Key);
        }
    }

    public class XSIAnimationData
    {
        public Dictionary<string, XSIAnimationContent> RuntimeAnimationContentDictionary = new Dictionary<string, XSIAnimationContent>();
        /// <summary>A skinning matrix per skin bone; empty for a model without skin.</summary>
        public Matrix[] BoneTransforms = new Matrix[0];
        internal List<string> SkinBoneNames = new List<string>();
        Model model;
        int[] skinBones = new int[0];
        Matrix[] inverseBindPose;

        /// <summary>Takes the model's pose as it is now as the bind pose of its skin bones.</summary>
        public void ResolveBones(Model model)
        {
            this.model = model;
            Matrix[] bindPose = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(bindPose);
            skinBones = SkinBoneNames.Select(name => model.Bones.Find(bone => bone.Name == name).Index).ToArray();
            inverseBindPose = skinBones.Select(index => { Matrix.Invert(bindPose[index], out Matrix inverse); return inverse; }).ToArray();
            BoneTransforms = new Matrix[skinBones.Length];
        }

        /// <summary>
        /// Writes the animated absolute transforms, and a skin bone's bind pose inverse times its
        /// animated absolute transform into BoneTransforms.
        /// </summary>
        public void ComputeBoneTransforms(Matrix[] transforms)
        {
            model.CopyAbsoluteBoneTransformsTo(transforms);
            for (int i = 0; i < skinBones.Length; i++)
                BoneTransforms[i] = inverseBindPose[i] * transforms[skinBones[i]];
        }
    }
}
