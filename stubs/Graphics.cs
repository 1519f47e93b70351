// Stand-in for XNA Game Studio 3.1's Microsoft.Xna.Framework.Graphics device, render targets,
// textures and sprite batch. A plain renderer: it keeps sizes and states and draws nothing.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SurfaceFormat { Color, Single }
    public enum DepthFormat { Depth24 }
    public enum SpriteBlendMode { None, AlphaBlend, Additive }
    public enum SpriteSortMode { Deferred, Immediate }
    public enum SaveStateMode { None, SaveState }
    public enum SpriteEffects { None }

    public struct Color
    {
        public byte R, G, B, A;

        public Color(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
            A = 255;
        }

        public Color(Vector3 color) : this(new Vector4(color, 1f)) { }

        public Color(Vector4 color)
        {
            R = ToByte(color.X);
            G = ToByte(color.Y);
            B = ToByte(color.Z);
            A = ToByte(color.W);
        }

        static byte ToByte(float value)
        {
            return (byte)MathF.Round(Math.Clamp(value, 0f, 1f) * 255f);
        }

        public static Color White => new Color(255, 255, 255);
        public static Color Black => new Color(0, 0, 0);
        public static Color Turquoise => new Color(64, 224, 208);
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
    }

    public struct Viewport
    {
        public int Width, Height;
    }

    public class GraphicsDevice
    {
        public PresentationParameters PresentationParameters { get; } = new PresentationParameters();
        public DepthStencilBuffer DepthStencilBuffer { get; set; }
        /// <summary>The current target's size, as SetRenderTarget on index 0 resets it.</summary>
        public Viewport Viewport { get; private set; }

        internal GraphicsDevice(int backBufferWidth, int backBufferHeight)
        {
            PresentationParameters.BackBufferWidth = backBufferWidth;
            PresentationParameters.BackBufferHeight = backBufferHeight;
            DepthStencilBuffer = new DepthStencilBuffer(this, backBufferWidth, backBufferHeight, DepthFormat.Depth24);
            SetRenderTarget(0, null);
        }

        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            // Other indices are ignored here, where XNA binds them as further simultaneous
            // targets.
            if (renderTargetIndex != 0) return;
            Viewport = renderTarget == null
                ? new Viewport { Width = PresentationParameters.BackBufferWidth, Height = PresentationParameters.BackBufferHeight }
                : new Viewport { Width = renderTarget.Width, Height = renderTarget.Height };
        }

        public void Clear(Color color) { }
    }

    public class Texture2D
    {
        public int Width { get; }
        public int Height { get; }

        internal Texture2D(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

    public class RenderTarget2D
    {
        Texture2D texture;

        public int Width => texture.Width;
        public int Height => texture.Height;

        /// <summary>
        /// The level count and surface format are ignored here, so a Single target is the same
        /// blank texture as a Color one.
        /// </summary>
        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
        {
            texture = new Texture2D(width, height);
        }

        /// <summary>
        /// XNA gives back what was drawn into the target; here it is always the same blank texture,
        /// so only its size means anything.
        /// </summary>
        public Texture2D GetTexture()
        {
            return texture;
        }
    }

    public class DepthStencilBuffer
    {
        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format) { }
    }

    public class SpriteBatch
    {
        public SpriteBatch(GraphicsDevice graphicsDevice) { }

        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) { }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation,
                         Vector2 origin, float scale, SpriteEffects effects, float layerDepth) { }

        public void End() { }
    }
}
