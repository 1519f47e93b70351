/*
 * Wraps a content-pipeline Model as a drawable Object, optionally with XSI animation read from its
 * Tag. Update advances the selected animation clip to the scene time and stores that time. Draw
 * composes the object's world matrix and draws the child objects under it. It then picks a
 * technique for each mesh effect (skinned, per-mesh name, caller override or the first one) and
 * fills the effect parameters from the SAS container before drawing each mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XSIXNARuntime;

namespace Cubicle
{
    public class CustomModel : Object
    {
        private Model model;
        private bool useBones;
        private XSIAnimationData animData;  // animdata of our model
        private XSIAnimationContent animContent;    // animcontent of choice within animdata
        /// <summary>
        /// Technique names matched to model.Meshes by index; meshes beyond the end of the list get
        /// no per-mesh name.
        /// </summary>
        private List<String> meshTechniques;
        //Time frame to move
        private double time;
        //faktor to blend
        private float blend = 1.0f;
        
        public CustomModel(String name, String animKey, ContentManager content, List<String> meshTechniques, bool useBones, float blend)
        {
            model = content.Load<Model>(name);
            this.meshTechniques = meshTechniques;
            
            //load animations
            animData = model.Tag as XSIAnimationData;
            // Without XSIAnimationData in the Tag, animContent stays null, so PlayBackAt does
            // nothing and Draw never selects skinning.
            if(animData!=null){
                animContent = animData.RuntimeAnimationContentDictionary[animKey];
                animContent.BindModelBones(model);
                animData.ResolveBones(model);
            } 
            else{
                animContent = null;
            }
            this.useBones = useBones;
            this.name = name;
            this.blend = blend;
        }

       
        public override void Update(double time, double framerate)
        {
            base.Update(time, framerate);
            // Kept for the g_time effect parameter set in Draw.
            this.time = time;
            PlayBackAt(animContent, time, blend);
            
        }

        // Sets animChannel to the specified frame ( = time) and blends with faktor blend
        private void PlayBackAt(XSIAnimationContent animContent, double time, float blend) {
            if (animContent == null) {
                return;
            }

            // Looping clips wrap the time; e.g. a duration of 2000 ms with time 4500 gives 500.
            // The Duration > 0 check avoids a modulo by zero, and non-looping clips keep the raw
            // time.
            if (animContent.Loop && time > animContent.Duration.TotalMilliseconds && animContent.Duration > TimeSpan.Zero)
            {
                time %= animContent.Duration.TotalMilliseconds;
            }
            // The time value is read as milliseconds, and every channel is then played back at
            // that time with the blend factor.
            animContent.CurrentTime = TimeSpan.FromMilliseconds(time);

            foreach (KeyValuePair<string, XSIAnimationChannel> channel in animContent.Channels)
            {
                channel.Value.PlayBack(animContent.CurrentTime, blend);
            }
        }

        /// <summary>
        /// Draws the model on its transforms
        /// </summary>
        public void Draw(XSISASContainer sasContainer, Matrix parent)
        {
            Draw(sasContainer, parent, null);
        }
        // Does actual Drawing of this object.
        public override void Draw(XSISASContainer sasContainer, Matrix parent, string techniqueOverride)
        {
            // Scale, then rotation X, Y, Z, then translation, and finally the parent's transform,
            // placing the model in world space.
            Matrix world = Matrix.CreateScale(scale) * Matrix.CreateRotationX(rotation.X) * Matrix.CreateRotationY(rotation.Y) * Matrix.CreateRotationZ(rotation.Z) * Matrix.CreateTranslation(position);

            world *= parent;
            // Children receive this object's world matrix as their parent, so they follow its
            // transform.
            base.Draw(sasContainer,world, techniqueOverride);

            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            bool hasSkinning = false;
            Matrix[] boneTransforms=null;

            if (animData != null)
            {
                // Skinning is enabled only when the animation data yields at least one bone
                // transform.
                animData.ComputeBoneTransforms(transforms);
                boneTransforms = animData.BoneTransforms;
                if (boneTransforms.Length > 0)
                {
                    // set skinning technique
                    hasSkinning = true;
                }
            }

            int index = 0;  
            string technique = null;
            foreach (ModelMesh mesh in model.Meshes)
            {
                string meshTechniqueOverride=null;
                // technique remembers the last per-mesh name seen and is not reset for later
                // meshes; it only feeds the ssao remapping below.
                if (index < meshTechniques.Count)
                {
                    meshTechniqueOverride = meshTechniques[index];
                    technique = meshTechniqueOverride;
                }
                // A caller override replaces the per-mesh name for every effect of the mesh.
                if (techniqueOverride != null)
                {
                    meshTechniqueOverride = techniqueOverride;

                }
                index++;

                foreach (Effect effect in mesh.Effects)
                {
                    // Priority: Skinned when nothing is named and the mesh is skinned; otherwise
                    // the named technique if the effect has it; otherwise the effect's first
                    // technique.
                    if (meshTechniqueOverride == null && hasSkinning && effect.Techniques["Skinned"]!=null)
                        effect.CurrentTechnique = effect.Techniques["Skinned"];
                    else if (meshTechniqueOverride!= null && effect.Techniques[meshTechniqueOverride] != null)
                    {
                        // little hack for spheresize effect
                        if (meshTechniqueOverride == "ssao" && technique == "spherical") meshTechniqueOverride = "ssaoDynamic";
                        if (meshTechniqueOverride == "ssao" && technique == "spherical2") meshTechniqueOverride = "ssaoDynamic2";
                        if (meshTechniqueOverride == "ssao" && technique == "spherical3") meshTechniqueOverride = "ssaoDynamic2";
                        if (meshTechniqueOverride == "ssao" && technique == "spherical4") meshTechniqueOverride = "ssaoDynamic3";

                        // E.g. Draw with "ssao" on a mesh listed as spherical3 sets ssaoDynamic2.
                        effect.CurrentTechnique = effect.Techniques[meshTechniqueOverride];
                    }
                    else
                        effect.CurrentTechnique = effect.Techniques[0];

                    if (hasSkinning && effect.Parameters["Bones"] != null)
                    {
                        effect.Parameters["Bones"].SetValue(boneTransforms);
                    }

                    // SAS values are applied first and Model and g_time are written after, so
                    // those two take the values computed here. Each effect must define both
                    // parameters, since the lookup returns null otherwise.
                    foreach (EffectParameter parameter in effect.Parameters) {
                        sasContainer.SetEffectParameterValue(parameter);
                    }
                    effect.Parameters["Model"].SetValue(world);
                    effect.Parameters["g_time"].SetValue((float)this.time);
                }
                mesh.Draw();
            }
        }
    }
}
