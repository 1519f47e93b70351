using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Cubicle
{
	/// <summary>
	/// Scene 1.
	/// </summary>
	// Fixed Scenes - combine different levels in special scenes for diffrent gfx settings and more effects.
	public class FirstScene : Scene
	{
		private LinkedList<XSIScene> xsiScenes = new LinkedList<XSIScene>();
		float fogDepth = 100f;
		/// <summary>
		/// Title image drawn between bars 4 and 8.
		/// </summary>
		private Texture2D title;
        private float RadialLength;
        private int lastBeat;

		public FirstScene(double start, double end, GraphicsDevice graphicsDevice, ContentManager content)
			: base(start, end, graphicsDevice, content)
		{
            title = content.Load<Texture2D>(@"textures\title");

            XmlDocument document = content.Load<XmlDocument>("Levels/Pallo2");
            xsiScenes.AddLast(new XSIScene(document, 0, 5000, content));
        }

		public override void Update(float time)
		{
			time = time - (float)Start;
			// Fog depth swings between 170 and 230, further than the ScifiRoom scene.
			fogDepth = ((float)Math.Sin((time) * 4)) * 30 + 200;
            RadialLength = Math.Abs((float)Math.Sin((time) * 2));
            

			Demo.g_sample_rad = 0.1f;
			Demo.g_jitter = 1.0f;
			Demo.g_intensity = 17.0f;
			Demo.g_scale = 100.0f;


			base.Update(time);

			foreach (XSIScene xsiScene in xsiScenes)
			{
				xsiScene.Update(time);
			}
		}

		public override void Draw()
		{
            if (Demo.Song.Position.Bar >= 8)
            {
                foreach (XSIScene xsiScene in xsiScenes)
                {
                    {
                        // Cuts on every even beat once bar 8 is reached; lastBeat keeps each beat
                        // to one cut.
                        if ((Demo.Song.Position.Beat % 2) == 0 && lastBeat != Demo.Song.Position.Beat)
                            xsiScene.NextCamera();
                    }
                }
            }
            lastBeat = Demo.Song.Position.Beat;

            // Target normalscene

            graphicsDevice.SetRenderTarget(0, Demo.RtFull[1]);
   		    graphicsDevice.DepthStencilBuffer = Demo.depthBufferFull;
            graphicsDevice.Clear(Color.Black);

			foreach (XSIScene xsiScene in xsiScenes)
			{
				xsiScene.Draw(null);
			}

            // Target SSAO Depth
            graphicsDevice.SetRenderTarget(0, Demo.SsaoDepth);
            graphicsDevice.SetRenderTarget(1, Demo.SsaoCamera);
   		    graphicsDevice.DepthStencilBuffer = Demo.depthBufferSSAO;
		    graphicsDevice.Clear(Color.White);
            foreach (XSIScene xsiScene in xsiScenes)
            {
                xsiScene.Draw("ssao");
            }

		    // Done.
            graphicsDevice.SetRenderTarget(0, null);
            graphicsDevice.SetRenderTarget(1, null);
            

            CompositeFog(Demo.RtFull[0], Demo.RtFull[1].GetTexture(), Demo.SsaoDepth.GetTexture(), new Vector4(1f,0.5f,0.8f,1.0f), fogDepth);
            

            // Target SSAO Weight
            graphicsDevice.SetRenderTarget(0, Demo.RtHalf[2]);
   		    graphicsDevice.DepthStencilBuffer = Demo.depthBufferHalf;

		    // Cleared to black and never drawn into, so the SSAO weight this scene composites
		    // comes only from the blurred clear.
		    graphicsDevice.Clear(Color.Black);

            graphicsDevice.SetRenderTarget(0, null);

            GaussianBlur(Demo.RtHalf[2].GetTexture(), Demo.RtHalf[2], Demo.RtHalf[3], Demo.depthBufferHalf, 0.2f);

            // Target SSAO-Bloom
            graphicsDevice.SetRenderTarget(0, Demo.RtHalf[0]);
   		    graphicsDevice.DepthStencilBuffer = Demo.depthBufferHalf;
		    graphicsDevice.Clear(Color.Black);

            // Perform bloom, using target surface 0 as a texture and target surface 1 as a temporary variable.
            Bloom(Demo.RtFull[0].GetTexture());

		    // Done with SSAO and bloom
            graphicsDevice.SetRenderTarget(0, null);

            GaussianBlur(Demo.RtHalf[0].GetTexture(),Demo.RtHalf[0],Demo.RtHalf[1], Demo.depthBufferHalf,1.0f);

                        //Target composite

	        graphicsDevice.SetRenderTarget(0, Demo.RtFull[1]);
		    graphicsDevice.DepthStencilBuffer = Demo.depthBufferFull;
            graphicsDevice.Clear(Color.White);

	        // Composite SSAO and Bloom together, and store the result back to the current
		    // backbuffer. Since this scene already has everything backed into it, except
		    // a bit of compositing, that makes this the output buffer also.

    		CompositeSSAO(Demo.RtHalf[2].GetTexture(),Demo.RtHalf[0].GetTexture(),Demo.RtFull[0].GetTexture());
            
            
    		
	    	// Target radialblur
    		graphicsDevice.SetRenderTarget(0, Demo.RtFull[5]);
		    graphicsDevice.DepthStencilBuffer = Demo.depthBufferFull;
            graphicsDevice.Clear(Color.White);

            // A length of zero gives no radial streaks in this scene, although RadialLength is
            // still updated.
            RadialBlur(Demo.RtFull[1].GetTexture(), 0.0f);
            
            // Blur out first part of song
            if (Demo.Song.Position.Bar < 8)
            {
                graphicsDevice.SetRenderTarget(0, null);
                GaussianBlur(Demo.RtFull[5].GetTexture(), Demo.RtFull[5], Demo.RtFull[7], Demo.depthBufferFull, 18 - Demo.Song.Position.Seconds);
            }
            if (Demo.Song.Position.Bar >= 8)
            {
                graphicsDevice.SetRenderTarget(0, null);
                // After bar 8 the blur strength is sin(RadialLength)^4; RadialLength stays in
                // 0..1, so this stays below about 0.51.
                GaussianBlur(Demo.RtFull[5].GetTexture(), Demo.RtFull[5], Demo.RtFull[7], Demo.depthBufferFull, (float)Math.Pow(Math.Sin(RadialLength),4));
            }

    
            // Backbuffer as target.
            graphicsDevice.SetRenderTarget(0, null);
		    graphicsDevice.DepthStencilBuffer = Demo.depthBufferDefault;
            graphicsDevice.Clear(Color.Black);

		
		    // Draw fullscreen
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

            Color Fade = Color.White;
            if (Demo.Song.Position.Bar < 8)
                Fade = new Color(new Vector3(Demo.Song.Position.Seconds / 15f));
            spriteBatch.Draw(Demo.RtFull[5].GetTexture(), Demo.outputRectangle,Fade);

		    spriteBatch.End();

            // Title screen
            Color Fadetitle = Color.White;
            if (Demo.Song.Position.Bar >= 4 && Demo.Song.Position.Bar < 8)
            {

                // Title alpha rises from 0 at 7.5 s to 1 at 11.25 s; values past 1 saturate in the
                // colour.
                Fadetitle = new Color(new Vector4(new Vector3(1f), (Demo.Song.Position.Seconds - 7.5f) / 3.75f));

                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                // Position and origin are set for a 1280x720 layout and scaled to the internal
                // resolution.
                Vector2 titlePos = new Vector2(350f * Program.InternalX / 1280f, 250f * Program.InternalY / 720f);
                Vector2 titleOrigin = new Vector2(390f * Program.InternalX / 1280f, 175f * Program.InternalY / 720f);
                float faktor = Program.InternalX / 1280f;

                // The title grows slowly: scale 0.8 at 7.5 s, plus 0.2 for every further 7.5 s,
                // times the width factor.
                spriteBatch.Draw(title, titlePos, null, Fadetitle, 0, titleOrigin / 2, (0.8f + (Demo.Song.Position.Seconds - 7.5f) / 75 * 2) * faktor, SpriteEffects.None,
                    0f);
                // Drawn over the final full-screen image in the back buffer.
                spriteBatch.End();
            }
            
			

        }
	}


    
}
