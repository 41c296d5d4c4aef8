/*
 * Provides the game base class that wires the MonoGame lifecycle into shared Globals. The
 * constructor configures the graphics device manager, sizes the window to fit the screen and hooks
 * device-reset and resize events. Initialize creates the Camera and then switches to full screen.
 * LoadContent rebuilds the batches before calling the subclass loader, and a device reset unloads
 * and then reloads content. Each Update polls input, handles the full-screen and debug keys and
 * refreshes the camera before PerformUpdate. Each Draw calls PerformDraw, optionally overlays
 * counters and bumps Frames, which a one-second timer turns into Fps and Lps.
 */
using System;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace FantasyLand.BoilerPlate {
    public abstract class GameBase : Game {
        /// <summary>
        /// These counters are incremented per frame and per update, then read and zeroed by the
        /// timer tick.
        /// </summary>
        private volatile int Frames;
        private volatile int Logics;

        private bool showDebugInfo;

        /// <summary>
        /// A WinForms timer, so its Tick runs on the message loop rather than inside Update or
        /// Draw. It is started lazily from the first Draw.
        /// </summary>
        private Timer tmrOneSecond;

        protected abstract void PerformContentLoading();
        protected abstract void PerformUpdate(GameTime gameTime);
        protected abstract void PerformDraw(GameTime gameTime);

        public bool GameStarted { get { return Globals.CurrentOverworldPosition != null; } }
        public int Fps { get; private set; }
        public int Lps { get; private set; }

        private int DeviceWidth { get { return Globals.Graphics.PreferredBackBufferWidth; } }
        private int DeviceHeight { get { return Globals.Graphics.PreferredBackBufferHeight; } }

        public int BackBufferWidth { get { return DeviceWidth; } }
        public int BackBufferHeight { get { return DeviceHeight; } }
        public int VirtWidth { get; private set; }
        public int VirtHeight { get; private set; }

        /// <summary>
        /// Fires on Alt+Enter or F12. Keys convert implicitly to KeyQuery here.
        /// </summary>
        private KeyQuery kqToggleFullScreen = new KeyQueryOr(new KeyQueryAnd(KeyQuery.Alt, Keys.Enter), Keys.F12);

        public GameBase(int vWidth, int vHeight) {
            if (vWidth < 1)
                throw new ArgumentOutOfRangeException("vWidth");
            if (vHeight < 1)
                throw new ArgumentOutOfRangeException("vHeight");

            VirtWidth = vWidth;
            VirtHeight = vHeight;

            // Update is called at a fixed rate, so Lps reflects that rate while Fps counts actual
            // draws.
            IsFixedTimeStep = true;

            Content.RootDirectory = "Content";

            Globals.Graphics = new GraphicsDeviceManager(this);
            Globals.Graphics.IsFullScreen = false;

            var size = DesiredWindowSize;
            Globals.Graphics.PreferredBackBufferWidth = (int)size.X;
            Globals.Graphics.PreferredBackBufferHeight = (int)size.Y;
            Globals.Graphics.PreferredBackBufferFormat = SurfaceFormat.Color;
            Globals.Graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
            Globals.Graphics.PreferMultiSampling = false;
            Globals.Graphics.SynchronizeWithVerticalRetrace = true;
            Globals.Graphics.PreferMultiSampling = true;
            // Before a device exists MonoGame asks for 32 samples, which no GLX visual offers; 4 is
            // what DesktopGL itself takes as its maximum.
            Globals.Graphics.PreparingDeviceSettings += (s, e) => e.GraphicsDeviceInformation.PresentationParameters.MultiSampleCount = 4;

            Window.AllowUserResizing = false;

            // With hardware mode switching off, full screen covers the desktop at its current
            // resolution instead of changing display mode.
            Globals.Graphics.HardwareModeSwitch = false;

            Globals.SamplerState = SamplerState.LinearClamp;

            Window.ClientSizeChanged += SizeChanged;

            Globals.Graphics.DeviceResetting += Graphics_DeviceResetting;
            Globals.Graphics.DeviceReset += Graphics_DeviceReset;

            // check FPS
            tmrOneSecond = new Timer() {
                Interval = 1000
            };
            tmrOneSecond.Tick += tmrOneSecond_Tick;

            Relocate();
        }

        /// <summary>
        /// A device reset drops the batches, so content is unloaded just before the reset and
        /// loaded again afterwards.
        /// </summary>
        private void Graphics_DeviceReset(object sender, EventArgs e) {
            LoadContent();
        }

        private void Graphics_DeviceResetting(object sender, EventArgs e) {
            UnloadContent();
        }

        private void tmrOneSecond_Tick(object sender, EventArgs e) {
            Fps = Frames; Frames = 0;
            Lps = Logics; Logics = 0;
        }

        /// <summary>
        /// In windowed mode the virtual size is shrunk, keeping its aspect ratio, to fit within 80%
        /// of the current screen. Example: 1920x1080 on a 1600x900 screen caps width at 1280,
        /// giving 1280x720. Any exception, such as a missing window handle, falls back to the
        /// unscaled virtual size.
        /// </summary>
        private Vector2 DesiredWindowSize {
            get {
                var w = VirtWidth;
                var h = VirtHeight;

                try {
                    if (!Globals.Graphics.IsFullScreen) {
                        var screen = Screen.FromHandle(Window.Handle);
                        var maxWidth = (int)Math.Round(screen.Bounds.Width * 0.80f);
                        var maxHeight = (int)Math.Round(screen.Bounds.Height * 0.80f);

                        if (w > maxWidth) {
                            w = maxWidth;
                            h = (int)Math.Round((float)VirtHeight / VirtWidth * w);
                        }
                        // This second check covers screens where the height limit binds even after
                        // the width has been reduced.
                        if (h > maxHeight) {
                            h = maxHeight;
                            w = (int)Math.Round((float)VirtWidth / VirtHeight * h);
                        }
                    }
                }
                catch {
                    w = VirtWidth;
                    h = VirtHeight;
                }

                return new Vector2(w, h);
            }
        }

        /// <summary>
        /// Copies the new client size into the preferred back-buffer size. ApplyChanges runs only
        /// if a dimension really differs, and any failure is swallowed.
        /// </summary>
        private void SizeChanged(object sender, EventArgs e) {
            try {
                bool update = false;
                if (Globals.Graphics.PreferredBackBufferWidth != Window.ClientBounds.Width) {
                    Globals.Graphics.PreferredBackBufferWidth = Window.ClientBounds.Width;
                    update = true;
                }
                if (Globals.Graphics.PreferredBackBufferHeight != Window.ClientBounds.Height) {
                    Globals.Graphics.PreferredBackBufferHeight = Window.ClientBounds.Height;
                    update = true;
                }

                if (update) {
                    Globals.Graphics.ApplyChanges();
                }
            }
            catch { }
        }

        public void ToggleFullScreen() {
            if (Globals.Graphics.IsFullScreen) {
                SetWindowed();
            }
            else {
                SetFullScreen();
            }
        }

        /// <summary>
        /// The manager leaves full screen first so that DesiredWindowSize, which skips the 80%
        /// limit while IsFullScreen is true, computes the windowed size.
        /// </summary>
        public void SetWindowed() {
            if (Globals.Graphics.IsFullScreen) {
                Globals.Graphics.ToggleFullScreen();
            }

            var winSize = DesiredWindowSize;
            Globals.Graphics.PreferredBackBufferWidth = (int)winSize.X;
            Globals.Graphics.PreferredBackBufferHeight = (int)winSize.Y;
            Globals.Graphics.IsFullScreen = false;
            Globals.Graphics.ApplyChanges();
            Relocate();
        }

        public void SetFullScreen() {
            if (!Globals.Graphics.IsFullScreen) {
                // Full screen uses the bounds of whichever screen currently holds the window.
                var screen = Screen.FromHandle(Window.Handle);

                Globals.Graphics.PreferredBackBufferWidth = screen.Bounds.Width;
                Globals.Graphics.PreferredBackBufferHeight = screen.Bounds.Height;
                Globals.Graphics.IsFullScreen = true;
                Globals.Graphics.ApplyChanges();
            }
        }

        private void Relocate() {
        }

        protected override void Initialize() {
            // The camera is created before base.Initialize, because the framework's initialization
            // is what triggers LoadContent. The switch to full screen comes last.
            Globals.Camera = new Camera(VirtWidth, VirtHeight, BackBufferWidth, BackBufferHeight);

            base.Initialize();

            SetFullScreen();
        }

        /// <summary>
        /// SafeUnload runs first so that repeated calls after device resets do not leave old
        /// batches alive. The batches and font exist before PerformContentLoading, so subclasses
        /// can use them, and sprites are loaded after it.
        /// </summary>
        protected sealed override void LoadContent() {

            SafeUnload();

            Globals.SpriteBatch = new SpriteBatch(GraphicsDevice);
            Globals.PrimitiveBatch = new PrimitiveBatch(GraphicsDevice, Content);

            Globals.GameFont =
                Content.Load<SpriteFont>("GameFont");

            PerformContentLoading();
            SpriteCache.Instance.LoadSprites(Content);

            base.LoadContent();
        }

        protected override void UnloadContent() {
            SpriteCache.Instance.Unload();
            SafeUnload();
            base.UnloadContent();
        }

        /// <summary>
        /// Null-conditional disposal lets this run before anything has been created and run twice
        /// in a row.
        /// </summary>
        private void SafeUnload() {
            Globals.SpriteBatch?.Dispose();
            Globals.SpriteBatch = null;
            Globals.PrimitiveBatch?.Dispose();
            Globals.PrimitiveBatch = null;
        }

        /// <summary>
        /// The finally block ensures the framework update and the Logics count happen even if
        /// subclass code throws, though the exception still propagates.
        /// </summary>
        protected sealed override void Update(GameTime gameTime) {
            try {

                // Input is polled first so that every KeyPressed check in this update, including
                // those in PerformUpdate, sees the same edge.
                InputHandler.Poll();
                if (InputHandler.KeyPressed(kqToggleFullScreen)) {
                    ToggleFullScreen();
                }

                if (InputHandler.KeyPressed(Keys.F11)) {
                    // show debug info
                    showDebugInfo = !showDebugInfo;
                }

                Globals.PrimitiveBatch?.Update();
                // This is passed every update. Camera.Update rebuilds its matrices only when a
                // size has actually changed, so the camera follows full-screen and resize changes
                // cheaply.
                Globals.Camera?.Update(VirtWidth, VirtHeight, BackBufferWidth, BackBufferHeight);

                PerformUpdate(gameTime);
            }
            finally {
                base.Update(gameTime);
                ++Logics;
            }
        }

        protected sealed override void Draw(GameTime gameTime) {
            try {
                // Each frame starts drawing to the back buffer regardless of which render target
                // was left bound.
                GraphicsDevice.SetRenderTarget(null);

                PerformDraw(gameTime);

                if (showDebugInfo && GameStarted) {
                    Globals.BeginSpriteBatch(RenderSpace.Screen);

                    // The text is right-aligned 16 units in from the virtual right edge, with each
                    // line placed below the previous one via NextLine.
                    var tO = VirtWidth - 16;     // offset left
                    var tP = 16;                 // start at this height
                    SpriteBatchExt.DrawOutlineString(Globals.SpriteBatch, Globals.GameFont, string.Format("FPS: {0}", Fps), new Vector2(tO, tP), TextAnchor.TopRight, Color.Black, Color.White, 1, 0f);
                    tP = Utils.NextLine(Globals.GameFont, tP);
                    SpriteBatchExt.DrawOutlineString(Globals.SpriteBatch, Globals.GameFont, string.Format("LPS: {0}", Lps), new Vector2(tO, tP), TextAnchor.TopRight, Color.Black, Color.White, 1, 0f);
                    tP = Utils.NextLine(Globals.GameFont, tP);
                    if (Globals.DebugText != null) {
                        SpriteBatchExt.DrawOutlineString(Globals.SpriteBatch, Globals.GameFont, Globals.DebugText, new Vector2(tO, tP), TextAnchor.TopRight, Color.Black, Color.White, 1, 0f);
                    }

                    Globals.EndSpriteBatch();
                }
            }
            finally {
                base.Draw(gameTime);
                // Frames is counted even when drawing threw an exception.
                Frames++;
                if (tmrOneSecond != null) {
                    // Start is attempted on every frame until the timer runs, and any failure is
                    // ignored.
                    if (!tmrOneSecond.Enabled) {
                        try {
                            tmrOneSecond.Start();
                        }
                        catch { }
                    }
                }
            }
        }
    }
}
