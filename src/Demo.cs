/*
 * LoadContent builds the shared targets and depth buffers once, fits the internal image into the
 * back buffer and creates the scenes with their spans in song seconds. Each Update hands the
 * game's total time to the shared Song, exits once that time reaches the last scene's End, and
 * otherwise picks and updates the scene holding that time, which Draw then draws.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Cubicle
{
    /// <summary>
    /// Plays the scenes one after another on the song's clock and exits after the last one. Holds
    /// the render targets, depth buffers and SSAO settings that the scenes share.
    /// </summary>
    public class Demo : Game
    {
        /// <summary>
        /// Text shown in the window title; cleared every frame.
        /// </summary>
        public static string Output = "";
        /// <summary>
        /// Read by Scene.DrawSSAO on each call, so a new value applies from the next SSAO pass;
        /// they start at 0.
        /// </summary>
        public static float g_sample_rad, g_jitter, g_intensity, g_scale;
        public static Song Song = new Song();

        public static RenderTarget2D[] RtFull = new RenderTarget2D[8];
        public static RenderTarget2D[] RtHalf = new RenderTarget2D[4];
        public static RenderTarget2D SsaoDepth, SsaoCamera;
        /// <summary>
        /// depthBufferDefault keeps the device's own depth buffer so it can be restored after a
        /// pass such as GaussianBlur leaves another one set.
        /// </summary>
        public static DepthStencilBuffer depthBufferFull, depthBufferHalf, depthBufferSSAO, depthBufferDefault;
        /// <summary>
        /// The internal image fitted into the back buffer, keeping its aspect.
        /// </summary>
        public static Rectangle outputRectangle;
        /// <summary>
        /// The cast comes before the division: 1280 / 720 in integers gives 1, as floats about
        /// 1.778.
        /// </summary>
        public static float AspectRatio = (float)Program.InternalX / Program.InternalY;

        GraphicsDeviceManager graphics;
        List<Scene> scenes = new List<Scene>();
        /// <summary>
        /// Chosen by Update and drawn by Draw, so Update must run before the first Draw.
        /// </summary>
        Scene currentScene;

        public Demo()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = Program.InternalX;
            graphics.PreferredBackBufferHeight = Program.InternalY;
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            int fullX = Program.InternalX, fullY = Program.InternalY;
            for (int i = 0; i < RtFull.Length; i++)
                RtFull[i] = new RenderTarget2D(GraphicsDevice, fullX, fullY, 1, SurfaceFormat.Color);
            for (int i = 0; i < RtHalf.Length; i++)
                RtHalf[i] = new RenderTarget2D(GraphicsDevice, fullX / 2, fullY / 2, 1, SurfaceFormat.Color);
            SsaoDepth = new RenderTarget2D(GraphicsDevice, fullX, fullY, 1, SurfaceFormat.Single);
            SsaoCamera = new RenderTarget2D(GraphicsDevice, fullX, fullY, 1, SurfaceFormat.Color);
            depthBufferFull = new DepthStencilBuffer(GraphicsDevice, fullX, fullY, DepthFormat.Depth24);
            depthBufferHalf = new DepthStencilBuffer(GraphicsDevice, fullX / 2, fullY / 2, DepthFormat.Depth24);
            depthBufferSSAO = new DepthStencilBuffer(GraphicsDevice, fullX, fullY, DepthFormat.Depth24);
            depthBufferDefault = GraphicsDevice.DepthStencilBuffer;

            int backX = GraphicsDevice.PresentationParameters.BackBufferWidth;
            int backY = GraphicsDevice.PresentationParameters.BackBufferHeight;
            // The smaller scale fits the whole image: a 1920x1200 back buffer gives 1.5 and 1.667,
            // so 1.5, an output of 1920x1080 and the rectangle (0, 60, 1920, 1080).
            float fit = Math.Min((float)backX / fullX, (float)backY / fullY);
            int outX = (int)(fullX * fit), outY = (int)(fullY * fit);
            outputRectangle = new Rectangle((backX - outX) / 2, (backY - outY) / 2, outX, outY);

            // Start and end in seconds of the song: 16 bars, 8, 8, 16 and 4.
            scenes.Add(new FirstScene(0, 30, GraphicsDevice, Content));
            scenes.Add(new TunnelScene(30, 45, GraphicsDevice, Content));
            scenes.Add(new Tunnel2Scene(45, 60, GraphicsDevice, Content));
            scenes.Add(new ScifiRoomScene(60, 90, GraphicsDevice, Content));
            scenes.Add(new LastScene(90, 97.5, GraphicsDevice, Content));
        }

        protected override void Update(GameTime gameTime)
        {
            Song.Update((float)gameTime.TotalGameTime.TotalSeconds);
            float time = Song.Position.Seconds;
            // Only the last scene's End is checked, so that scene must be the one that ends
            // latest.
            if (time >= scenes[scenes.Count - 1].End)
            {
                Exit();
                return;
            }
            // Spans are half-open, so at exactly 30 s TunnelScene is chosen, not FirstScene; the
            // spans must cover every time from 0 up to the last End.
            currentScene = scenes.Find(scene => time >= scene.Start && time < scene.End);
            currentScene.Update(time);
        }

        protected override void Draw(GameTime gameTime)
        {
            currentScene.Draw();
            Window.Title = Output;
            Output = "";
        }
    }
}
