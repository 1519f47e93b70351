using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Cubicle
{
    /// <summary>
    /// A part of the demo, played from Start to End seconds of the song, and the post-process passes
    /// the scenes share. Each pass draws a quad over the whole current target through its effect.
    /// </summary>
    public abstract class Scene
    {
        const int BlurSampleCount = 15;
        const float BloomThreshold = 0.25f;

        public double Start { get; set; }
        public double End { get; set; }

        protected GraphicsDevice graphicsDevice;
        protected ContentManager content;
        protected SpriteBatch spriteBatch;

        Effect fog, ssao, gaussianBlur, bloom, compositeSSAO, radialBlur;

        public Scene(double start, double end, GraphicsDevice graphicsDevice, ContentManager content)
        {
            Start = start;
            End = end;
            this.graphicsDevice = graphicsDevice;
            this.content = content;
            spriteBatch = new SpriteBatch(graphicsDevice);
            fog = content.Load<Effect>("effects/fog");
            ssao = content.Load<Effect>("effects/ssao");
            gaussianBlur = content.Load<Effect>("effects/gaussianblur");
            bloom = content.Load<Effect>("effects/bloom");
            compositeSSAO = content.Load<Effect>("effects/compositessao");
            radialBlur = content.Load<Effect>("effects/radialblur");
        }

        /// <param name="time">Song time in seconds</param>
        public virtual void Update(float time) { }

        public abstract void Draw();

        /// <summary>
        /// Fogs the colour image by depth into target, then unsets the target.
        /// </summary>
        protected void CompositeFog(RenderTarget2D target, Texture2D color, Texture2D depth, Vector4 fogColor, float fogDepth)
        {
            graphicsDevice.SetRenderTarget(0, target);
            fog.Parameters["DepthTexture"].SetValue(depth);
            fog.Parameters["FogColor"].SetValue(fogColor);
            fog.Parameters["FogDepth"].SetValue(fogDepth);
            DrawQuad(fog, color);
            graphicsDevice.SetRenderTarget(0, null);
        }

        /// <summary>
        /// Ambient occlusion from the SSAO depth pass, with the demo's SSAO settings, into the
        /// current target.
        /// </summary>
        protected void DrawSSAO()
        {
            ssao.Parameters["CameraTexture"].SetValue(Demo.SsaoCamera.GetTexture());
            ssao.Parameters["g_sample_rad"].SetValue(Demo.g_sample_rad);
            ssao.Parameters["g_jitter"].SetValue(Demo.g_jitter);
            ssao.Parameters["g_intensity"].SetValue(Demo.g_intensity);
            ssao.Parameters["g_scale"].SetValue(Demo.g_scale);
            DrawQuad(ssao, Demo.SsaoDepth.GetTexture());
        }

        /// <summary>
        /// Blurs source horizontally into temp, then vertically into target.
        /// </summary>
        protected void GaussianBlur(Texture2D source, RenderTarget2D target, RenderTarget2D temp, DepthStencilBuffer depth, float amount)
        {
            graphicsDevice.DepthStencilBuffer = depth;
            graphicsDevice.SetRenderTarget(0, temp);
            SetBlurParameters(1f / source.Width, 0, amount);
            DrawQuad(gaussianBlur, source);
            graphicsDevice.SetRenderTarget(0, target);
            SetBlurParameters(0, 1f / temp.Height, amount);
            DrawQuad(gaussianBlur, temp.GetTexture());
            graphicsDevice.SetRenderTarget(0, null);
        }

        /// <summary>
        /// Weights from a Gaussian of the given amount, summing to 1, and offsets a texel apart.
        /// </summary>
        void SetBlurParameters(float dx, float dy, float amount)
        {
            float[] weights = new float[BlurSampleCount];
            Vector2[] offsets = new Vector2[BlurSampleCount];
            float total = 0;
            for (int i = 0; i < BlurSampleCount; i++)
            {
                int k = i - BlurSampleCount / 2;
                weights[i] = amount > 0 ? (float)Math.Exp(-k * k / (2.0 * amount * amount)) : (k == 0 ? 1 : 0);
                offsets[i] = new Vector2(k * dx, k * dy);
                total += weights[i];
            }
            for (int i = 0; i < BlurSampleCount; i++)
                weights[i] /= total;
            gaussianBlur.Parameters["SampleWeights"].SetValue(weights);
            gaussianBlur.Parameters["SampleOffsets"].SetValue(offsets);
        }

        /// <summary>
        /// Keeps the parts of source brighter than the threshold, into the current target.
        /// </summary>
        protected void Bloom(Texture2D source)
        {
            bloom.Parameters["BloomThreshold"].SetValue(BloomThreshold);
            DrawQuad(bloom, source);
        }

        /// <summary>
        /// Darkens the colour image by the SSAO weight and adds the bloom, into the current target.
        /// </summary>
        protected void CompositeSSAO(Texture2D ssaoTexture, Texture2D bloomTexture, Texture2D color)
        {
            compositeSSAO.Parameters["SSAOTexture"].SetValue(ssaoTexture);
            compositeSSAO.Parameters["BloomTexture"].SetValue(bloomTexture);
            DrawQuad(compositeSSAO, color);
        }

        /// <summary>
        /// Streaks source out from the centre by length, into the current target.
        /// </summary>
        protected void RadialBlur(Texture2D source, float length)
        {
            radialBlur.Parameters["BlurLength"].SetValue(length);
            DrawQuad(radialBlur, source);
        }

        void DrawQuad(Effect effect, Texture2D texture)
        {
            Viewport viewport = graphicsDevice.Viewport;
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                spriteBatch.Draw(texture, new Rectangle(0, 0, viewport.Width, viewport.Height), Color.White);
                pass.End();
            }
            effect.End();
            spriteBatch.End();
        }
    }
}
