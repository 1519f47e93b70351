// Stand-in for XNA Game Studio 3.1's Microsoft.Xna.Framework (the game host and its small types).
// A plain host: no window and no real timing. Run() advances the game clock by a fixed 1/60 s a
// frame, without waiting, until Exit() is called.
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public static class MathHelper
    {
        public const float Pi = MathF.PI;

        public static float ToRadians(float degrees)
        {
            return degrees / 180f * Pi;
        }
    }

    public static class VectorExtensions
    {
        extension(Vector3)
        {
            public static Vector3 Up => Vector3.UnitY;
        }
    }

    public struct Rectangle
    {
        public int X, Y, Width, Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// Unlike XNA's GameTime, this one carries only TotalGameTime, with no elapsed or real time and
    /// no IsRunningSlowly.
    /// </summary>
    public class GameTime
    {
        public TimeSpan TotalGameTime { get; private set; }

        internal GameTime(TimeSpan totalGameTime)
        {
            TotalGameTime = totalGameTime;
        }
    }

    public class GameWindow
    {
        public string Title { get; set; }
    }

    public class GraphicsDeviceManager
    {
        public int PreferredBackBufferWidth { get; set; } = 800;
        public int PreferredBackBufferHeight { get; set; } = 600;

        public GraphicsDeviceManager(Game game)
        {
            game.graphicsDeviceManager = this;
        }
    }

    public class Game
    {
        internal GraphicsDeviceManager graphicsDeviceManager;
        bool exiting;

        public ContentManager Content { get; } = new ContentManager();
        public GameWindow Window { get; } = new GameWindow();
        public GraphicsDevice GraphicsDevice { get; private set; }

        /// <summary>
        /// The device is made at the preferred size and LoadContent is called directly, with no
        /// Initialize step between them as XNA's Game has.
        /// </summary>
        public void Run()
        {
            GraphicsDevice = new GraphicsDevice(graphicsDeviceManager.PreferredBackBufferWidth,
                                                graphicsDeviceManager.PreferredBackBufferHeight);
            LoadContent();
            for (long frame = 0; ; frame++)
            {
                GameTime gameTime = new GameTime(TimeSpan.FromTicks(frame * TimeSpan.TicksPerSecond / 60));
                Update(gameTime);
                if (exiting) return;
                Draw(gameTime);
            }
        }

        public void Exit()
        {
            exiting = true;
        }

        protected virtual void LoadContent() { }
        protected virtual void Update(GameTime gameTime) { }
        protected virtual void Draw(GameTime gameTime) { }
    }
}
