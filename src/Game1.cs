/*
 * Runs the game loop on top of GameBase, keeping shared state in Globals. While the sprite cache
 * loads, it shows the cover with an animated LOADING line; after that it starts a game in
 * overworld cell World 5,5. Each update first applies any level change queued by the previous
 * update's edge check, then updates the level and particles, runs a new edge check and counts the
 * sign text down. Drawing stacks the level layers, particles and entities, then hearts, sign or
 * tutorial text and the game-over prompt. Neighbouring cells load from files named "Name-XxY.tmx".
 */
namespace FantasyLand
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;

    using BoilerPlate;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    using Things;

    public class Game1 : GameBase
    {
        /// <summary>
        /// Shown while loading and whenever the game has not started.
        /// </summary>
        private Texture2D GameCover;

        /// <summary>
        /// Set by Escape, but acted on only once the sprite cache has loaded.
        /// </summary>
        private bool exitRequested;

        /// <summary>
        /// Climbs once per update while loading and is wrapped to 0..79 in PerformDraw to pick 0 to
        /// 3 dots.
        /// </summary>
        private int loadingIdx;

        /// <summary>
        /// Counts the fade-in frames of the sign now showing, and goes back to zero whenever no
        /// sign shows.
        /// </summary>
        private int signTextFadeInCounter;

        /// <summary>
        /// Stays in place until the player moves sideways while it is on screen.
        /// </summary>
        private string tutorialText;

        public Game1()
            : base(1280, 720)
        {
        }

        /// <summary>
        /// Does nothing until the sprite cache has loaded, and it replaces Globals.Level, which
        /// also replaces Globals.Player.
        /// </summary>
        protected void NewGame()
        {
            if (SpriteCache.Instance.Loaded)
            {
                Globals.CurrentOverworldPosition = new OverworldPosition
                {
                    Name = "World",
                    X = 5,
                    Y = 5,
                };
                // OverworldPosition.ToString makes this "World-5x5.tmx".
                Globals.Level = Level.LoadLevel($"{Globals.CurrentOverworldPosition}.tmx");
                Globals.SignText = "Welcome to Fantasy Land!";
                Globals.SignTextTTL = 120;

                this.tutorialText = "To move Rand use the Left Stick, or the Arrow Keys!";
            }
        }

        protected override void PerformContentLoading()
        {
            Globals.Pixel = new Texture2D(this.GraphicsDevice, 1, 1);
            Globals.Pixel.SetData(new[] { Color.White });

            GameCover = this.Content.Load<Texture2D>("GameCover");
        }

        /// <summary>
        /// Loads the neighbour when the player has crossed the left or right edge, and only queues
        /// it; PerformUpdate swaps it in on the next update. Only X is checked.
        /// </summary>
        private void OverworldLogic()
        {
            var player = Globals.Player;
            if (player == null) return;

            // Works on a clone, so the current cell stays unchanged until the queued swap is
            // applied.
            var nextOWSpot = Globals.CurrentOverworldPosition.Clone();
            // Vector2 is a struct, so the copy keeps the player's Y, and only X is overwritten
            // below.
            nextOWSpot.PlayerPosition = player.Location;

            Level nextLevel = null;

            try
            {
                // Example: at X = -3 in World-5x5, this loads World-4x5.tmx and places the player
                // at that level's PixelWidth.
                if (player.Location.X < 0)
                {
                    nextOWSpot.X--;
                    nextLevel = Level.LoadLevel($"{nextOWSpot}.tmx");
                    // Uses the width of the new screen, since the player enters the left
                    // neighbour from its right edge.
                    nextOWSpot.PlayerPosition.X = nextLevel.PixelWidth;
                }
                else if (player.Location.X > Globals.Level.PixelWidth)
                {
                    nextOWSpot.X++;
                    nextLevel = Level.LoadLevel($"{nextOWSpot}.tmx");
                    // Entering the right neighbour puts the player on its left edge.
                    nextOWSpot.PlayerPosition.X = 0;
                }

                // Nothing is queued unless a neighbour loaded.
                if (nextLevel != null)
                {
                    Globals.NextOverworldPosition = nextOWSpot;
                    Globals.NextLevel = nextLevel;
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                // world boundaries
                if (player.Location.X < 0)
                {
                    // A neighbour file that cannot be found marks the world's edge, so the player
                    // is clamped to the current level's 0..PixelWidth.
                    player.Location.X = 0;
                }

                if (player.Location.X > Globals.Level.PixelWidth)
                {
                    player.Location.X = Globals.Level.PixelWidth;
                }
            }
        }

        protected override void PerformUpdate(GameTime gameTime)
        {
            // An Escape during loading waits for the sprite cache: its worker loads through this
            // game's content and device, and needs this loop to make its textures.
            if (InputHandler.KeyPressed(Keys.Escape)) this.exitRequested = true;
            // Escape is polled before the loading check, so a press during loading is remembered
            // until exit is allowed.
            if (this.exitRequested && SpriteCache.Instance.Loaded) this.Exit();

            // While loading, only the dot counter moves and no game state is touched.
            if (!SpriteCache.Instance.Loaded)
            {
                loadingIdx++;
                return;
            }
            
            if (!this.GameStarted) this.NewGame();

            // Moves the player object onto the queued level, sets its entry position, lets
            // FixPosition adjust it, and only then commits the new cell.
            if (Globals.NextLevel != null && Globals.NextOverworldPosition != null)
            {
                var player = Globals.Player;
                Globals.Level = Globals.NextLevel;
                Globals.Level.Player = player;
                player.Location = Globals.NextOverworldPosition.PlayerPosition;
                player.FixPosition(Globals.Level);
                Globals.CurrentOverworldPosition = Globals.NextOverworldPosition;
            }
            // Both are cleared on every update, so a queued change applies at most once.
            Globals.NextLevel = null;
            Globals.NextOverworldPosition = null;

            // Bounds are set again each update, so after a swap the camera follows the new level's
            // size.
            Globals.Camera.SetBounds(0, 0, Globals.Level.PixelWidth, Globals.Level.PixelHeight);
            Globals.Level.Update();

            if (Globals.Particles.Any())
            {
                // Particles update concurrently on worker threads; dead or null entries are still
                // visited here because pruning happens only in PerformDraw.
                Parallel.ForEach(Globals.Particles, part => { part?.Update(Globals.Level); });
            }

            // Runs after the level update, so an edge crossed this update is applied at the start
            // of the next one.
            this.OverworldLogic();

            // Goes down by one per update and never drops below zero.
            if (Globals.SignTextTTL > 0)
            {
                Globals.SignTextTTL--;
            }

            if (Globals.SignTextTTL < 0)
            {
                Globals.SignTextTTL = 0;
            }
        }

        protected override void PerformDraw(GameTime gameTime)
        {
            // Clear and draw background color
            var c = this.GameStarted && Globals.Level != null ? Globals.Level.BackgroundColor : new Color(85, 85, 85);
            this.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target | ClearOptions.Stencil, c, 0.0f, 0);

            SpriteBatch sb;

            if (!SpriteCache.Instance.Loaded || !this.GameStarted)
            {
                sb = Globals.BeginSpriteBatch(RenderSpace.Screen);
                
                var bw = (float)GameCover.Width;
                var bh = (float)GameCover.Height;

                // Fits the cover inside the virtual screen with a 16-pixel margin on each side.
                // Example: a 1000x500 cover on 1280x720 gives 0.5 * 1280 = 640, which is not over
                // 720, so bh = 0.5 * 1248 = 624, bw = 1248, bx = 16, by = 48.
                if (((bh / bw) * VirtWidth) > VirtHeight)
                {
                    bw = (bw / bh) * (VirtHeight - 32);
                    bh = VirtHeight - 32;
                }
                else
                {
                    bh = (bh / bw) * (VirtWidth - 32);
                    bw = VirtWidth - 32;
                }

                var bx = (VirtWidth - bw) / 2;
                var by = (VirtHeight - bh) / 2;
                sb.Draw(
                    GameCover,
                    new Rectangle((int)Math.Floor(bx), (int)Math.Floor(by), (int)Math.Ceiling(bw), (int)Math.Ceiling(bh)),
                    Color.White);

                Globals.EndSpriteBatch();

                // Example: loadingIdx 125 wraps to 45, floor(45 / 20) = 2, giving "LOADING . .".
                loadingIdx %= 80;
                var dots = (int)Math.Floor(loadingIdx / 20.0);
                StringBuilder info = new StringBuilder("LOADING");
                for (int i = 0; i < dots; i++)
                {
                    info.Append(" .");
                }

                sb = Globals.BeginSpriteBatch(RenderSpace.Screen);
                DrawBlockOfText(sb, Globals.GameFont, 32, 32, TextAnchor.TopLeft, info.ToString());
                Globals.EndSpriteBatch();
                return;
            }

            Globals.Level.DrawBackground();

            if (Globals.Particles.Any())
            {
                Globals.PrimitiveBatch.Begin(Globals.Camera, false);
                // Walks backwards so RemoveAt does not skip the next item; null and dead particles
                // are removed here.
                for (int i = Globals.Particles.Count - 1; i >= 0; i--)
                {
                    var part = Globals.Particles[i];
                    if (part?.IsAlive == true)
                    {
                        part.Draw(Globals.PrimitiveBatch);
                    }
                    else
                    {
                        Globals.Particles.RemoveAt(i);
                    }
                }
                Globals.PrimitiveBatch.End();
            }

            // Draw order sets depth: Background3 entities, level tiles, Foreground3 entities,
            // foreground tiles, then Foreground1 entities on top.
            Globals.Level.DrawEntities(Layer.Background3);
            Globals.Level.DrawLevel();
            Globals.Level.DrawEntities(Layer.Foreground3);
            Globals.Level.DrawForeground();
            Globals.Level.DrawEntities(Layer.Foreground1);

            sb = Globals.BeginSpriteBatch(RenderSpace.Screen);

            var tileSprite = SpriteCache.Instance["PlatformerArt-Redux"];
            var hx = 16;
            var hy = 16;

            var player = Globals.Player;
            if (player != null)
            {
                // A fractional max-health part gets no heart, and health rounds to the nearest
                // half. Example: Health 2.3 gives Math.Round(4.6) / 2 = 2.5, which draws two full
                // hearts and one half heart.
                var pMaxHlt = Math.Floor(player.MaxHealth);
                var pHlt = Math.Round(player.Health * 2) / 2;
                if ((pHlt < 0.5) && (player.Health > 0))
                {
                    // Any health above zero still shows at least half a heart.
                    pHlt = 0.5;
                }

                for (double i = 0; i < pMaxHlt; i++)
                {
                    // Twelve hearts per row, with each new row 40 pixels lower and starting again
                    // at x 16.
                    if ((i >= 1) && ((int)i % 12 == 0))
                    {
                        hy += 40;
                        hx = 16;
                    }
    
                    int hIdx;
                    if (pHlt >= (i + 1))
                    {
                        hIdx = 17; // Full heart
                    }
                    else if (pHlt >= (i + 0.5))
                    {
                        hIdx = 35; // Half heart
                    }
                    else
                    {
                        hIdx = 53; // Empty heart
                    }

                    sb.DrawSprite(tileSprite, hIdx, hx, hy, 0.5f, SpriteEffects.None, Color.White);
                    hx += 40;
                }
            }

            // Process Sign tile commands
            if (Globals.Level != null && player != null && player.IsAlive)
            {
                // While the player overlaps a Sign command, each draw sets its Text and resets the
                // timer to 60, so the text stays up as long as the player stands there and fades
                // after leaving.
                foreach (var cmd in Globals.Level.Commands)
                {
                    if ("Sign".Equals(cmd.CommandType, StringComparison.OrdinalIgnoreCase))
                    {
                        if (cmd.Location.CollidesWith(player.CurrentHitBox))
                        {
                            Globals.SignText = cmd["Text"];
                            Globals.SignTextTTL = 60;
                        }
                    }
                }
            }

            if (player == null || !player.IsAlive)
            {
                // Clears any sign so that only the game-over prompt shows.
                Globals.SignText = "";
                Globals.SignTextTTL = 0;
                DrawBlockOfText(sb, Globals.GameFont, VirtWidth / 2, VirtHeight / 3, TextAnchor.Center, "GAME OVER!");

                DrawBlockOfText(sb, Globals.GameFont, VirtWidth / 10, VirtHeight * 9 / 10, TextAnchor.CenterLeft, "ESC: Quit");
                DrawBlockOfText(sb, Globals.GameFont, VirtWidth * 9 / 10, VirtHeight * 9 / 10, TextAnchor.CenterRight, "ENTER: Try again");

                // The sprite batch is ended before returning, so Begin and End stay paired. Enter
                // is read held, like Start: a press is seen by the first of several updates before
                // a slow draw, never by this draw.
                if (InputHandler.IsKeyDown(Keys.Enter) || (GamePad.GetState(PlayerIndex.One).Buttons.Start == ButtonState.Pressed))
                {
                    Globals.EndSpriteBatch();

                    // NewGame reloads the starting cell, which gives a new player, and sets the
                    // tutorial prompt again.
                    NewGame();
                    return;
                }
            }

            if (Globals.Player != null && this.tutorialText != null)
            {
                // The tutorial takes the sign slot when it is already showing or when no other
                // sign is left, renewing 80 ticks each draw; once the player has sideways velocity
                // it stops renewing and its last 80 ticks run out.
                if ((Globals.SignText == this.tutorialText) || (Globals.SignTextTTL <= 0))
                {
                    Globals.SignText = this.tutorialText;
                    Globals.SignTextTTL = 80;
                    if (Globals.Player.Velocity.X != 0)
                    {
                        this.tutorialText = null;
                    }
                }
            }

            if (Globals.SignTextTTL > 0)
            {
                // SignTextTTL is a double, so this is a fraction. Example: TTL 15 gives 0.5,
                // fading out over the last 30 ticks, and any TTL from 30 up gives 1 or more, which
                // DrawBlockOfText clamps to 1.
                var sign_opacity = Globals.SignTextTTL / 30;

                // Fade In
                if ((sign_opacity >= 1) && (this.signTextFadeInCounter < 30))
                {
                    this.signTextFadeInCounter++;
                    sign_opacity = this.signTextFadeInCounter / 30f;
                }

                DrawBlockOfText(
                    sb,
                    Globals.GameFont,
                    VirtWidth / 2,
                    VirtHeight / 4,
                    TextAnchor.Center,
                    Globals.SignText,
                    (float)sign_opacity);
            }
            else
            {
                this.signTextFadeInCounter = 0;
            }

            Globals.EndSpriteBatch();
        }

        /// <summary>
        /// Draws nothing at zero opacity or below. It turns literal backslash-n and backslash-r
        /// sequences into real breaks and splits on either character, so a CR-LF pair leaves an
        /// empty entry that also moves down a line.
        /// </summary>
        private static void DrawBlockOfText(SpriteBatch sb, SpriteFont font, int tx, int ty, TextAnchor anchor, string text, float opacity = 1)
        {
            if (opacity <= 0) return;
            if (opacity >= 1) opacity = 1;

            if (!string.IsNullOrWhiteSpace(text))
            {
                text = text.Replace(@"\n", "\n").Replace(@"\r", "\r");
                var lines = text.Split("\r\n".ToCharArray());
                foreach (var line in lines)
                {
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        // Draws a black outline and a white fill; both colours are scaled by
                        // opacity.
                        sb.DrawOutlineString(
                            font,
                            line,
                            new Vector2(tx, ty),
                            anchor,
                            new Color(Color.Black, opacity),
                            new Color(opacity, opacity, opacity, opacity));
                    }

                    // Blank entries still move down a line, so empty lines keep their spacing.
                    ty = font.NextLine(ty);
                }
            }
        }
    }
}
