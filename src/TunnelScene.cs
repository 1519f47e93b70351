/*
 * Renders the single loaded tunnel scene through a chain of colour, depth, fog, SSAO, bloom,
 * radial blur and fade-in. It uses fast-moving fog depth, a pulsing SSAO intensity and an orange
 * fog colour. Update sets the shared Demo values and moves the scene from scene-relative time.
 * Draw cuts cameras on the beat and hands each render target to the next stage.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Xml;
using XSIXNARuntime;

namespace Cubicle
{
  public class TunnelScene : Scene
  {
    private float RadialLength;
    private int lastBeat;

    LinkedList<XSIScene> xsiScenes = new LinkedList<XSIScene>();
    float fogDepth = 100f;

    public TunnelScene(double start, double end, GraphicsDevice graphicsDevice, ContentManager content)
      : base(start, end, graphicsDevice, content)
    {
      XmlDocument document = content.Load<XmlDocument>("Levels/Tunnel1");
      xsiScenes.AddLast(new XSIScene(document, 0, 5000, content));
    }

    /// <summary>
    /// Update the state of all objects in this scene by the specified
    /// amount.
    /// </summary>
    /// <param name="time">Current scene time in seconds</param>
    public override void Update(float time)
    {
      time = time - (float)Start;
      // fogDepth oscillates between 130 and 170 at 8 rad/s; RadialLength is |sin 2t|, within 0 to
      // 1.
      fogDepth = ((float)Math.Sin(time*8) * 20 + 150);
      RadialLength = (float)(Math.Abs(Math.Sin(time * 2)));


      Demo.g_sample_rad = 0.8f;
      // Intensity swings between 70 and 190 around 130 at 4 rad/s, recomputed each update so the
      // occlusion pulses.
      Demo.g_intensity = 130f + (float)Math.Sin(time * 4) * 60;
      Demo.g_jitter = 1.0f;
      Demo.g_scale = 100.0f;


      base.Update(time);
      foreach (XSIScene xsiScene in xsiScenes)
      {
        xsiScene.Update(time);
      }
    }

    /// <summary>
    /// Draw all objects in this scene
    /// </summary>
    public override void Draw()
    {
      //Camerawork
      if (Demo.Song.Position.Bar % 2 == 0)
      {
        foreach (XSIScene xsiScene in xsiScenes)
        {
          // Cuts only on even bars when the beat is a multiple of 4 and differs from the previous
          // frame's beat, so one beat gives one cut however many frames are drawn.
          if (Demo.Song.Position.Beat % 4 == 0 && lastBeat != Demo.Song.Position.Beat)
          {
            xsiScene.NextCamera();
          }
        }
      }
      lastBeat = Demo.Song.Position.Beat;
      //COLOR RENDER PASS
      graphicsDevice.SetRenderTarget(0, Demo.RtFull[1]);
      graphicsDevice.DepthStencilBuffer = Demo.depthBufferFull;
      graphicsDevice.Clear(Color.Black);
      // The colour pass goes into RtFull[1]. The depth pass after it writes SsaoDepth and
      // SsaoCamera at once for fog and SSAO.
      foreach (XSIScene xsiScene in xsiScenes)
      {
        xsiScene.Draw(null);
      }


      //SSAO DEPTH RENDER PASS
      graphicsDevice.SetRenderTarget(0, Demo.SsaoDepth);
      graphicsDevice.SetRenderTarget(1, Demo.SsaoCamera);
      graphicsDevice.DepthStencilBuffer = Demo.depthBufferSSAO;
      graphicsDevice.Clear(Color.White);
      foreach (XSIScene xsiScene in xsiScenes)
      {
        xsiScene.Draw("ssao");
      }
      graphicsDevice.SetRenderTarget(0, null);
      graphicsDevice.SetRenderTarget(1, null);
      // Fog colour (1, 0.3, 0.1) tints distant surfaces orange. The fogged image lands in
      // RtFull[0] and feeds both bloom and the final composite.
      CompositeFog(Demo.RtFull[0], Demo.RtFull[1].GetTexture(), Demo.SsaoDepth.GetTexture(),new Vector4(1, 0.3f, 0.1f, 1), fogDepth);



      //SSAO RENDER-PASS

      graphicsDevice.SetRenderTarget(0, Demo.RtHalf[2]);
      graphicsDevice.DepthStencilBuffer = Demo.depthBufferHalf;
      graphicsDevice.Clear(Color.Black);
      DrawSSAO();
      graphicsDevice.SetRenderTarget(0, null);

      GaussianBlur(Demo.RtHalf[2].GetTexture(), Demo.RtHalf[2], Demo.RtHalf[3], Demo.depthBufferHalf, 0.2f);

      //BLOOM RENDER PASS
      graphicsDevice.SetRenderTarget(0, Demo.RtHalf[0]);
      graphicsDevice.DepthStencilBuffer = Demo.depthBufferHalf;
      graphicsDevice.Clear(Color.Black);

      
      Bloom(Demo.RtFull[0].GetTexture());
      graphicsDevice.SetRenderTarget(0, null);
      GaussianBlur(Demo.RtHalf[0].GetTexture(), Demo.RtHalf[0], Demo.RtHalf[1], Demo.depthBufferHalf, 1);

      // RtFull[1] can be cleared here because CompositeFog has already carried its colour content
      // into RtFull[0].
      graphicsDevice.SetRenderTarget(0, Demo.RtFull[1]);
      graphicsDevice.DepthStencilBuffer = Demo.depthBufferFull;
      graphicsDevice.Clear(Color.White);

      CompositeSSAO(Demo.RtHalf[2].GetTexture(), Demo.RtHalf[0].GetTexture(), Demo.RtFull[0].GetTexture());

      //RADIAL BLUR RENDER-PASS  
      graphicsDevice.SetRenderTarget(0, Demo.RtFull[5]);
      graphicsDevice.DepthStencilBuffer = Demo.depthBufferFull;
      graphicsDevice.Clear(Color.White);

      RadialBlur(Demo.RtFull[1].GetTexture(), RadialLength);

      graphicsDevice.SetRenderTarget(0, null);
      // At RadialLength 1 the amount is sin(1)^4, about 0.50; at 0 no extra blur is added.
      GaussianBlur(Demo.RtFull[5].GetTexture(), Demo.RtFull[5], Demo.RtFull[7], Demo.depthBufferFull, (float)Math.Pow(Math.Sin(RadialLength), 4) );

      graphicsDevice.SetRenderTarget(0, null);
      graphicsDevice.DepthStencilBuffer = Demo.depthBufferDefault;
      graphicsDevice.Clear(Color.Black);

      spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.SaveState);
      
      Color fadeIn = Color.White;
      // Fades in over 15 song seconds during the first 8 bars, then stays at full white.
      if (Demo.Song.Position.Bar < 8)
      {
        fadeIn = new Color(new Vector3(Demo.Song.Position.Seconds / 15f));
      }
      spriteBatch.Draw(Demo.RtFull[5].GetTexture(), Demo.outputRectangle, fadeIn);
      spriteBatch.End();
    }
  }
}
