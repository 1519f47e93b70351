/*
 * Renders one XSI level as a timed scene with a multi-pass post-process chain. Update converts the
 * demo time to scene-relative time, animates the fog depth and radial-blur length, and sets the
 * shared SSAO globals. Draw switches cameras on the song's bars and renders a color pass and an
 * ssao-technique pass. It then applies fog, SSAO, bloom, their composite, radial blur and a
 * song-dependent Gaussian blur before drawing the result to the back buffer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Xml;
using Cubicle;
using XSIXNARuntime;

namespace Cubicle
{
    // Special scene (FirstScene, ScifiRoomScene) that combine all previously loaded xsiscenes.
    public class ScifiRoomScene : Scene
    {
        private LinkedList<XSIScene> xsiScenes = new LinkedList<XSIScene>();
        float fogDepth = 100f;
        private float RadialLength;
        private int lastBeat;

        public ScifiRoomScene(double start, double end, GraphicsDevice graphicsDevice, ContentManager content)
            : base(start, end, graphicsDevice, content)
        {
            // The level description is loaded from XML and becomes this scene's single XSIScene.
            XmlDocument document = content.Load<XmlDocument>("Levels/ScifiRoom1");
            xsiScenes.AddLast(new XSIScene(document, 0,5000, content));
        }
        public override void Update(float time)
        {
            time = time - (float)Start;
            // Time is now relative to Start; fogDepth swings between 100 and 160, and RadialLength
            // between 0 and 1.
            fogDepth = ((float)Math.Sin((time) * 4)) * 30 + 130;
            RadialLength = Math.Abs((float)Math.Sin((time) * 2));
            

            // These Demo globals are also written by FirstScene, so they are reset here on each
            // update.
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
                        // From bar 8 on, cameras advance at beat 0 of odd bars; lastBeat stops a
                        // repeat on later frames of the same beat, so bar 9 beat 0 switches once.
                        if ((Demo.Song.Position.Bar % 2) == 1 && Demo.Song.Position.Beat == 0 && lastBeat != Demo.Song.Position.Beat)
                            xsiScene.NextCamera();
                    }
                }
            }
            lastBeat = Demo.Song.Position.Beat;

            // Color pass with default techniques into RtFull[1].
            graphicsDevice.SetRenderTarget(0,Demo.RtFull[1]);
            graphicsDevice.DepthStencilBuffer = Demo.depthBufferFull;
            graphicsDevice.Clear(Color.Black);
            foreach (XSIScene xsiScene in xsiScenes)
            {
                xsiScene.Draw(null);
            }
            // The "ssao" technique pass writes to SsaoDepth and SsaoCamera together.
            graphicsDevice.SetRenderTarget(0,Demo.SsaoDepth);
            graphicsDevice.SetRenderTarget(1,Demo.SsaoCamera);
            graphicsDevice.DepthStencilBuffer = Demo.depthBufferSSAO;
            graphicsDevice.Clear(Color.White);
            foreach (XSIScene xsiScene in xsiScenes)
            {
                xsiScene.Draw("ssao");
            }

            // Both targets are unbound before later passes read their textures.
            graphicsDevice.SetRenderTarget(0, null);
            graphicsDevice.SetRenderTarget(1, null);

            // RtFull[0] is passed together with the color and depth textures and a pale blue fog
            // color; later passes read RtFull[0] as their source image.
            CompositeFog(Demo.RtFull[0], Demo.RtFull[1].GetTexture(), Demo.SsaoDepth.GetTexture(), new Vector4(0.7f,0.9f,1.0f,1.0f), fogDepth);


            // Target SSAO Weight
            graphicsDevice.SetRenderTarget(0,Demo.RtHalf[2]);
   		    graphicsDevice.DepthStencilBuffer = Demo.depthBufferHalf;
		    graphicsDevice.Clear(Color.Black);


            // The SSAO weight is drawn into RtHalf[2] and softened by a Gaussian blur of strength
            // 0.2, with RtHalf[3] as the second buffer.
            DrawSSAO();

            graphicsDevice.SetRenderTarget(0, null);


            GaussianBlur(Demo.RtHalf[2].GetTexture(), Demo.RtHalf[2],Demo.RtHalf[3], Demo.depthBufferHalf, 0.2f);

            // Target SSAO-Bloom
            graphicsDevice.SetRenderTarget(0,Demo.RtHalf[0]);
            graphicsDevice.DepthStencilBuffer = Demo.depthBufferHalf;
            graphicsDevice.Clear(Color.Black);


            // Perform bloom, using target surface 0 as a texture and target surface 1 as a temporary variable.
           Bloom(Demo.RtFull[0].GetTexture());

            graphicsDevice.SetRenderTarget(0, null);

            // The bloom output in RtHalf[0] is blurred at strength 1.0, with RtHalf[1] as the
            // second buffer.
            GaussianBlur(Demo.RtHalf[0].GetTexture(), Demo.RtHalf[0], Demo.RtHalf[1], Demo.depthBufferHalf, 1.0f);


            //Target composite

	        graphicsDevice.SetRenderTarget(0,Demo.RtFull[1]);
		    // RtFull[1] is reused for the composite because the raw color it held has already been
		    // consumed by CompositeFog.
		    graphicsDevice.DepthStencilBuffer = Demo.depthBufferFull;


            graphicsDevice.Clear(Color.White);

	        // Composite SSAO and Bloom together, and store the result back to the current
		    // backbuffer. Since this scene already has everything backed into it, except
		    // a bit of compositing, that makes this the output buffer also.
            // Meaning when everything else is drawn after composition, it will be drawn over.
    		CompositeSSAO(Demo.RtHalf[2].GetTexture(),Demo.RtHalf[0].GetTexture(),Demo.RtFull[0].GetTexture());

    		
	    	// Target radialblur
    		graphicsDevice.SetRenderTarget(0, Demo.RtFull[5]);
		    graphicsDevice.DepthStencilBuffer = Demo.depthBufferFull;
            graphicsDevice.Clear(Color.White);

            // The radial length ranges from 0 to 2, following RadialLength.
            RadialBlur(Demo.RtFull[1].GetTexture(), RadialLength * 2);

            // Blur out first part of song
            if (Demo.Song.Position.Bar < 8)
            {
                graphicsDevice.SetRenderTarget(0, null);
                // Before bar 8 the blur strength is 18 minus the song's seconds, e.g. 12 at 6 s,
                // so the image sharpens as the intro plays.
                GaussianBlur(Demo.RtFull[5].GetTexture(), Demo.RtFull[5], Demo.RtFull[7], Demo.depthBufferFull, 18 - Demo.Song.Position.Seconds);
            }
            if (Demo.Song.Position.Bar >= 8)
            {
                graphicsDevice.SetRenderTarget(0, null);
                // From bar 8 the strength is sin(RadialLength)^4, between 0 and about 0.5.
                GaussianBlur(Demo.RtFull[5].GetTexture(), Demo.RtFull[5], Demo.RtFull[7], Demo.depthBufferFull, (float)Math.Pow(Math.Sin(RadialLength), 4));
            }
                
	        // Backbuffer as target.
            graphicsDevice.SetRenderTarget(0, null);
		    graphicsDevice.DepthStencilBuffer = Demo.depthBufferDefault;
            graphicsDevice.Clear(Color.Black);

		    // Draw fullscreen
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.SaveState);

            Color Fade = Color.White;
            // Before bar 8 the image is tinted by seconds/15, e.g. half grey at 7.5 s, so it fades
            // in from black; later it is drawn untinted with blending off.
            if (Demo.Song.Position.Bar < 8)
                Fade = new Color(new Vector3(Demo.Song.Position.Seconds/15f));
            spriteBatch.Draw(Demo.RtFull[5].GetTexture(), Demo.outputRectangle, Fade);

		    spriteBatch.End();
        }
    }
}
