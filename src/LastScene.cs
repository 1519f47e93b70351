/*
 * Shows the credits texture with a timed fade, gives it a turquoise glow from a blurred copy, and
 * puts the result on screen. Update turns the song time into scene-relative time and stores it in
 * the time field, which Draw reads for the fade. Update also writes this scene's values into the
 * shared Demo.g_* fields. Draw chains three full-size targets: RtFull[0] holds the faded credits,
 * RtFull[1] their blur, and RtFull[2] the sharp image with the blur added, which is then copied to
 * the back buffer.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using XSIXNARuntime;

namespace Cubicle
{
  public class LastScene : Scene
  {
    /// <summary>
    /// The texture that we want to display.
    /// </summary>
    private Texture2D credits;
    public LastScene(double start, double end, GraphicsDevice graphicsDevice, ContentManager content)
      : base(start, end, graphicsDevice, content)
    {
      credits = content.Load<Texture2D>("textures\\credits");
    }
    /// <summary>
    /// Update the state of all objects in this scene by the specified
    /// amount.
    /// </summary>
    /// <param name="time">Current scene time in seconds</param>
    public override void Update(float time)
    {
      // Kept in a field because Draw takes no time argument and needs it for the fade; base.Update
      // also receives this scene-relative value.
      this.time = time - (float)Start;
      // These shared Demo fields are rewritten on every update, so values left by another scene do
      // not carry into this one.
      Demo.g_sample_rad = 0.1f;
      Demo.g_jitter = 1.0f;
      Demo.g_intensity = 17.0f;
      Demo.g_scale = 100.0f;
      base.Update(this.time);
    }
    private float time;
    private int lastBeat, lastBar;
    LinkedList<XSIScene> xsiScenes = new LinkedList<XSIScene>();
    private int scene = -1;
    Color fade = Color.Black;
    /// <summary>
    /// Draw all objects in this scene
    /// </summary>
    public override void Draw()
    {
      graphicsDevice.SetRenderTarget(0, Demo.RtFull[0]);
      graphicsDevice.DepthStencilBuffer = Demo.depthBufferFull;
      graphicsDevice.Clear(Color.Black);
      spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.SaveState);
      // Brightness ramps from 0 at scene start to 1 at 3.75 s. After 5 s it follows 7.4 - time
      // instead: 2.4 at 5 s falls to 1 at 6.4 s and to black at 7.4 s. Components above 1 add no
      // brightness.
      fade = new Color(new Vector3(time / 3.75f));
      if (time > 5f)
      {
        fade = new Color(new Vector3(7.4f - time));
      }
      spriteBatch.Draw(credits, new Rectangle(0, 0, Demo.RtFull[0].Width, Demo.RtFull[0].Height), fade);
      spriteBatch.End();
      
      // The target is unbound before its texture is read, as XNA needs for GetTexture. The blur
      // leaves its result in RtFull[1], which the additive pass below reads.
      graphicsDevice.SetRenderTarget(0, null);
      GaussianBlur(Demo.RtFull[0].GetTexture(), Demo.RtFull[1], Demo.RtFull[2], Demo.depthBufferFull, 1);
      spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.SaveState);
      fade=new Color(new Vector3(time/3.75f));
      if (time > 5f)
      {
        fade = new Color(new Vector3(7.4f - time));
      }

      spriteBatch.End();
      graphicsDevice.SetRenderTarget(0, Demo.RtFull[2]);
      graphicsDevice.DepthStencilBuffer = Demo.depthBufferFull;
      graphicsDevice.Clear(Color.Black);
      spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.SaveState);
      // The sharp credits go in opaque first, then the blur is added tinted turquoise, so bright
      // text gains a coloured halo while black stays black.
      spriteBatch.Draw(Demo.RtFull[0].GetTexture(), new Rectangle(0, 0, Demo.RtFull[0].Width, Demo.RtFull[0].Height), Color.White);         
      spriteBatch.End();
      spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.SaveState);
      spriteBatch.Draw(Demo.RtFull[1].GetTexture(), new Rectangle(0, 0, Demo.RtFull[0].Width, Demo.RtFull[0].Height), Color.Turquoise);     
      spriteBatch.End();
      


      graphicsDevice.SetRenderTarget(0, null);
      graphicsDevice.DepthStencilBuffer = Demo.depthBufferDefault;
      graphicsDevice.Clear(Color.Black);
      spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.SaveState);
      spriteBatch.Draw(Demo.RtFull[2].GetTexture(), Demo.outputRectangle, Color.White);
      spriteBatch.End();
    }
  }
}
