/*
 * Renders two loaded scenes, switching between them by song bar and beat, through a chain of fog,
 * SSAO, bloom and radial blur, then shows the result with a fade-in. Update moves both scenes and
 * animates fog depth and radial blur length from scene-relative time. Draw reads the song position
 * for camera cuts and visibility, then hands each stage's render target to the next. RtFull[1] is
 * used twice: first for the raw colour pass, then, once CompositeFog has consumed it, for the SSAO
 * and bloom composite.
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
  public class Tunnel2Scene : Scene
  {
    private float RadialLength;
    private int lastBeat;

    LinkedList<XSIScene> xsiScenes = new LinkedList<XSIScene>();
    float fogDepth = 100f;

    public Tunnel2Scene(double start, double end, GraphicsDevice graphicsDevice, ContentManager content)
      : base(start, end, graphicsDevice, content)
    {
      // Both scenes share the time window 0 to 5000, so they stay active together; only the Hide
      // flag set in Draw decides which one is drawn.
      XmlDocument document = content.Load<XmlDocument>("Levels/Pallo3");
      xsiScenes.AddLast(new XSIScene(document, 0, 5000, content));
      document = content.Load<XmlDocument>("Levels/Pallo4");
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
      // fogDepth swings between 140 and 160 with a period of 2π s. RadialLength is |sin 2t|, so it
      // stays in 0 to 1.
      fogDepth = ((float)Math.Sin(time) * 10 + 150);
      RadialLength = (float)(Math.Abs(Math.Sin(time * 2)));


      Demo.g_sample_rad = 0.2f;
      Demo.g_jitter = 1.0f;
      Demo.g_intensity = 30f;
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
          // lastBeat is only updated after the loop, so every scene advances its camera on the
          // same beat. It happens once per beat even though Draw runs on many frames during it, on
          // even bars at beats divisible by 4.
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


      int bar; int beat;
      {
        int i = 0;

        foreach (XSIScene xsiScene in xsiScenes)
        {
          // Visibility is rebuilt each frame from a default of hidden; index 0 is the first scene
          // loaded and index 1 the second. For example, bar 25 beat 2 shows the second scene, bar
          // 27 beat 3 the first, and bar 30 onward the second again.
          xsiScene.Hide = true;
          bar = Demo.Song.Position.Bar;
          beat = Demo.Song.Position.Beat;
          if ((bar < 25) || (bar == 25 && beat <= 1) || (bar == 27 && beat >= 2) || (bar > 27 && bar < 30))
          {
            if (i == 0)
            {
              xsiScene.Hide = false;
            }
          }
          if ((bar >= 25 && beat > 1) || (bar >= 26))
          {
            if ((bar < 27) || (bar == 27 && beat < 2) || (bar >= 30))
            {
              if (i == 1)
              {
                xsiScene.Hide = false;
              }

            }
          }
          xsiScene.Draw(null);
          i++;
        }
      }



      //SSAO DEPTH RENDER PASS
      graphicsDevice.SetRenderTarget(0, Demo.SsaoDepth);
      graphicsDevice.SetRenderTarget(1, Demo.SsaoCamera);
      graphicsDevice.DepthStencilBuffer = Demo.depthBufferSSAO;
      graphicsDevice.Clear(Color.White);
      // Hide keeps the value set above, so a hidden scene also stays out of the depth targets that
      // drive fog and SSAO.
      foreach (XSIScene xsiScene in xsiScenes)
      {
        xsiScene.Draw("ssao");
      }

      graphicsDevice.SetRenderTarget(0, null);
      graphicsDevice.SetRenderTarget(1, null);
      // Combines the colour pass with depth into RtFull[0] using a white fog colour; RtFull[0]
      // then feeds both bloom and the final composite.
      CompositeFog(Demo.RtFull[0], Demo.RtFull[1].GetTexture(), Demo.SsaoDepth.GetTexture(), new Vector4(1, 1, 1, 1), fogDepth);



      //SSAO RENDER-PASS
      graphicsDevice.SetRenderTarget(0, Demo.RtHalf[2]);
      graphicsDevice.DepthStencilBuffer = Demo.depthBufferHalf;
      graphicsDevice.Clear(Color.Black);

      DrawSSAO();
      graphicsDevice.SetRenderTarget(0, null);

      // The half-size SSAO result is blurred back into RtHalf[2] with RtHalf[3] as the second
      // target, at a lighter amount than the bloom blur.
      GaussianBlur(Demo.RtHalf[2].GetTexture(), Demo.RtHalf[2], Demo.RtHalf[3], Demo.depthBufferHalf, 0.2f);

      //BLOOM RENDER PASS
      graphicsDevice.SetRenderTarget(0, Demo.RtHalf[0]);
      graphicsDevice.DepthStencilBuffer = Demo.depthBufferHalf;
      graphicsDevice.Clear(Color.Black);

      
      Bloom(Demo.RtFull[0].GetTexture());
      graphicsDevice.SetRenderTarget(0, null);
      GaussianBlur(Demo.RtHalf[0].GetTexture(), Demo.RtHalf[0], Demo.RtHalf[1], Demo.depthBufferHalf, 1);

      graphicsDevice.SetRenderTarget(0, Demo.RtFull[1]);
      graphicsDevice.DepthStencilBuffer = Demo.depthBufferFull;
      graphicsDevice.Clear(Color.White);


      // RtFull[1] can be cleared and reused here because its colour-pass content is already folded
      // into RtFull[0].
      CompositeSSAO(Demo.RtHalf[2].GetTexture(), Demo.RtHalf[0].GetTexture(), Demo.RtFull[0].GetTexture());

      //RADIAL BLUR RENDER-PASS  
      graphicsDevice.SetRenderTarget(0, Demo.RtFull[5]);
      graphicsDevice.DepthStencilBuffer = Demo.depthBufferFull;
      graphicsDevice.Clear(Color.White);

      RadialBlur(Demo.RtFull[1].GetTexture(), RadialLength);

      graphicsDevice.SetRenderTarget(0, null);
      // RadialLength is at most 1 and sin(1)^8 is about 0.25, so this blur amount peaks near 0.25
      // and drops to 0 when RadialLength is 0.
      GaussianBlur(Demo.RtFull[5].GetTexture(), Demo.RtFull[5], Demo.RtFull[7], Demo.depthBufferFull, (float)Math.Pow(Math.Sin(RadialLength), 8));

      graphicsDevice.SetRenderTarget(0, null);
      graphicsDevice.DepthStencilBuffer = Demo.depthBufferDefault;
      graphicsDevice.Clear(Color.Black);

      spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.SaveState);      
      Color fadeIn = Color.White;
      if (Demo.Song.Position.Bar < 8)
      {
        // During the first 8 bars brightness is song seconds divided by 15, so the picture is half
        // bright at 7.5 s; from bar 8 it is drawn at full white.
        fadeIn = new Color(new Vector3(Demo.Song.Position.Seconds / 15f));
      }
      spriteBatch.Draw(Demo.RtFull[5].GetTexture(), Demo.outputRectangle, fadeIn);
      spriteBatch.End();
    }
  }
}
