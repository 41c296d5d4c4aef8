using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using FantasyLand.BoilerPlate;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FantasyLand.Tests
{
    /// <summary>
    /// Runs Game1 through its own loop, as Program.Main does, with a component that the game
    /// updates and draws after its own work each frame.
    /// </summary>
    public static class GameRunner
    {
        /// <summary>
        /// Calls step each frame once World-5x5 is up, until it returns true; Done stays false when
        /// the game ended first or maxFrames passed. Calls loading each frame while sprites load.
        /// </summary>
        public static Driver Play(Func<Game1, bool> step, Action<Game1> draw = null, int maxFrames = 1500, Action<Game1> loading = null)
        {
            // SDL closed the display of any game before this, and its GL context with it; MonoGame
            // would still delete that context in this game's loop.
            ((List<IntPtr>)typeof(GraphicsDevice).GetField("_disposeContexts", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            Globals.CurrentOverworldPosition = null;
            Globals.Level = null;
            Globals.SignText = null;
            Globals.SignTextTTL = 0;
            Globals.DebugText = null;
            Globals.Particles.Clear();
            Driver driver;
            using (var game = new Game1())
            {
                driver = new Driver(game, step, draw, maxFrames, loading);
                game.Components.Add(driver);
                SetKeys();
                game.Run();
            }

            driver.Failure?.Throw();
            return driver;
        }

        /// <summary>
        /// Holds these keys, and only these, as MonoGame's keyboard reports them.
        /// </summary>
        public static void SetKeys(params Keys[] keys)
        {
            var held = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            held.Clear();
            held.AddRange(keys);
        }

        /// <summary>
        /// Holds keys for the game's own input handler during direct level updates.
        /// </summary>
        public static void Hold(params Keys[] keys)
        {
            InputHandler.Prev = InputHandler.Current;
            InputHandler.Current = new KeyboardState(keys);
        }

        /// <summary>
        /// The colour drawn so far this frame at a point of the virtual screen.
        /// </summary>
        public static Color PixelAt(Game1 game, float x, float y)
        {
            var size = game.GraphicsDevice.PresentationParameters;
            var scale = size.BackBufferWidth / (float)game.VirtWidth;
            var pixel = new Color[1];
            game.GraphicsDevice.GetBackBufferData(new Rectangle((int)(x * scale), (int)(y * scale), 1, 1), pixel, 0, 1);
            return pixel[0];
        }

        public static void Updates(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Globals.Level.Update();
            }
        }

        public class Driver : DrawableGameComponent
        {
            private readonly Func<Game1, bool> step;
            private readonly Action<Game1> draw;
            private readonly Action<Game1> loading;
            private int framesLeft;

            public bool Done;
            public int LoadingFrames;
            public ExceptionDispatchInfo Failure;

            public Driver(Game1 game, Func<Game1, bool> step, Action<Game1> draw, int maxFrames, Action<Game1> loading) : base(game)
            {
                this.step = step;
                this.draw = draw;
                this.loading = loading;
                this.framesLeft = maxFrames;
            }

            public override void Update(GameTime gameTime)
            {
                if (!SpriteCache.Instance.Loaded)
                {
                    this.LoadingFrames++;
                    this.loading?.Invoke((Game1)this.Game);
                }

                // The game ends only between sprite loads: a load left running would hand its
                // textures to the next game's thread.
                if (--this.framesLeft < 0 || this.Done || this.Failure != null)
                {
                    if (SpriteCache.Instance.Loaded || this.framesLeft < -600)
                    {
                        this.Game.Exit();
                    }
                }
                else if (SpriteCache.Instance.Loaded && Globals.Level != null)
                {
                    this.Catch(() => this.Done = this.step((Game1)this.Game));
                }
            }

            public override void Draw(GameTime gameTime)
            {
                if (this.draw != null && Globals.Level != null && this.Failure == null)
                {
                    this.Catch(() => this.draw((Game1)this.Game));
                }
            }

            private void Catch(Action action)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    this.Failure = ExceptionDispatchInfo.Capture(e);
                }
            }
        }
    }
}
