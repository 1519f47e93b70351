// Stand-in for XNA Game Studio 3.1's Effect and Model (Microsoft.Xna.Framework.Graphics). An
// effect is built from a placeholder .fx file that declares its parameters and techniques and
// holds no shader code; parameters keep the value last set. Models draw nothing.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Microsoft.Xna.Framework.Graphics
{
    public class EffectParameter
    {
        public string Name { get; }
        /// <summary>The value last set, for reading back what a pass handed its shader.</summary>
        public object Value { get; private set; }

        internal EffectParameter(string name)
        {
            Name = name;
        }

        public void SetValue(float value) { Value = value; }
        public void SetValue(float[] value) { Value = value; }
        public void SetValue(Vector2[] value) { Value = value; }
        public void SetValue(Vector4 value) { Value = value; }
        public void SetValue(Vector4[] value) { Value = value; }
        public void SetValue(Matrix value) { Value = value; }
        public void SetValue(Matrix[] value) { Value = value; }
        public void SetValue(Texture2D value) { Value = value; }
    }

    /// <summary>The indexer by name gives null for a name the effect lacks, as XNA does.</summary>
    public class EffectParameterCollection : List<EffectParameter>
    {
        public EffectParameter this[string name] => Find(parameter => parameter.Name == name);
    }

    public class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }

    public class EffectTechnique
    {
        public string Name { get; }
        public List<EffectPass> Passes { get; } = new List<EffectPass>();

        internal EffectTechnique(string name)
        {
            Name = name;
        }
    }

    public class EffectTechniqueCollection : List<EffectTechnique>
    {
        public EffectTechnique this[string name] => Find(technique => technique.Name == name);
    }

    public class Effect
    {
        public EffectParameterCollection Parameters { get; } = new EffectParameterCollection();
        public EffectTechniqueCollection Techniques { get; } = new EffectTechniqueCollection();
        public EffectTechnique CurrentTechnique { get; set; }

        /// <summary>
        /// Reads "technique Name { pass P0 { } }" lines and "type Name;" or "type Name[n];" lines.
        /// </summary>
        internal Effect(string declarations)
        {
            foreach (string line in declarations.Split('\n'))
            {
                Match technique = Regex.Match(line, @"^\s*technique\s+(\w+)");
                Match parameter = Regex.Match(line, @"^\s*\w+\s+(\w+)\s*(\[\s*\d+\s*\])?\s*;");
                if (technique.Success)
                    Techniques.Add(new EffectTechnique(technique.Groups[1].Value));
                else if (parameter.Success)
                    Parameters.Add(new EffectParameter(parameter.Groups[1].Value));
                foreach (Match pass in Regex.Matches(line, @"\bpass\s+\w+"))
                    Techniques[Techniques.Count - 1].Passes.Add(new EffectPass());
            }
            CurrentTechnique = Techniques[0];
        }

        public void Begin() { }
        public void End() { }
    }

    public class ModelBone
    {
        public string Name { get; internal set; }
        public int Index { get; internal set; }
        public ModelBone Parent { get; internal set; }
        public Matrix Transform { get; set; } = Matrix.Identity;
    }

    public class ModelMesh
    {
        public List<Effect> Effects { get; } = new List<Effect>();

        public void Draw() { }
    }

    public class Model
    {
        /// <summary>Parents come before their children.</summary>
        public List<ModelBone> Bones { get; } = new List<ModelBone>();
        public List<ModelMesh> Meshes { get; } = new List<ModelMesh>();
        public object Tag { get; set; }

        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            foreach (ModelBone bone in Bones)
            {
                destinationBoneTransforms[bone.Index] = bone.Parent == null
                    ? bone.Transform
                    : bone.Transform * destinationBoneTransforms[bone.Parent.Index];
            }
        }
    }
}
