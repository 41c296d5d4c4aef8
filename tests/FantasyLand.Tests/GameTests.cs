/*
 * These are whole-game tests. Each one runs a fresh Game1 through GameRunner.Play and steers it by
 * holding keys with SetKeys. A stage counter inside the step callback walks a sequence across
 * frames, and the results are read back from Globals and from the returned Driver. One test
 * instead calls Program.Main with a content file hidden, to check the crash report written to
 * standard error.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using FantasyLand.BoilerPlate;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace FantasyLand.Tests
{
    public class GameTests
    {
        private const string Tutorial = "To move Rand use the Left Stick, or the Arrow Keys!";

        [Fact]
        public void StartLoadsWorld5x5WithWelcomeThenTutorialUntilTheHeroMoves()
        {
            int stage = 0;
            // Stage 0 checks the first loaded frame. Stage 1 waits for the tutorial sign and then
            // holds Left. The test finishes once the sign's time to live has run out after the
            // hero moved.
            var run = GameRunner.Play(game =>
            {
                if (stage == 0)
                {
                    Assert.Equal("World-5x5", Globals.CurrentOverworldPosition.ToString());
                    Assert.Equal("Welcome to Fantasy Land!", Globals.SignText);
                    stage = 1;
                }
                else if (stage == 1 && Globals.SignText == Tutorial)
                {
                    GameRunner.SetKeys(Keys.Left);
                    stage = 2;
                }

                // Once he has moved the tutorial runs out and does not come back.
                return stage == 2 && Globals.SignTextTTL == 0;
            });
            Assert.True(run.Done);
            // At least one frame passed while the sprites were still loading.
            Assert.True(run.LoadingFrames > 0);
        }

        [Fact]
        public void DeadHeroBringsGameOverAndEnterStartsANewGame()
        {
            int stage = 0;
            var run = GameRunner.Play(game =>
            {
                if (stage == 0)
                {
                    // Zero health must lead to game over, which the test recognises by Player
                    // being null and an empty sign. Holding Enter must then bring back a living
                    // hero and the welcome sign.
                    Globals.Player.Health = 0;
                    stage = 1;
                }
                else if (stage == 1 && Globals.Player == null && Globals.SignText == "")
                {
                    GameRunner.SetKeys(Keys.Enter);
                    stage = 2;
                }

                return stage == 2 && Globals.Player?.IsAlive == true && Globals.SignText == "Welcome to Fantasy Land!";
            });
            Assert.True(run.Done);
        }

        [Fact]
        public void EscapeEndsTheGame()
        {
            var frames = 0;
            GameRunner.Play(game =>
            {
                GameRunner.SetKeys(Keys.Escape);
                return ++frames > 60;
            });
            // Escape is held from the first step, so the game must end after one or two steps,
            // long before the 60 that would finish the test itself.
            Assert.InRange(frames, 1, 2);
        }

        [Fact]
        public void EscapeWhileLoadingEndsTheGameOnceTheSpritesAreIn()
        {
            var frames = 0;
            // Escape is held only during loading frames, so the game exits on the first frame
            // after loading, and step runs exactly once.
            var run = GameRunner.Play(game => ++frames > 60, loading: game => GameRunner.SetKeys(Keys.Escape));
            Assert.True(run.LoadingFrames > 1);
            Assert.Equal(1, frames);

            // The game after it still loads its sprites.
            Assert.True(GameRunner.Play(game => SpriteCache.Instance["Taco-Jar"]?.GetFrame(0) != null).Done);
        }

        [Fact]
        public void AnExceptionEscapingTheGameReachesTheCrashReport()
        {
            var font = Path.Combine(AppContext.BaseDirectory, "Content", "GameFont.xnb");
            var error = new StringWriter();
            var stderr = Console.Error;
            // The file move makes loading GameFont fail inside Main. The finally block restores
            // both the file and standard error even when Main throws.
            File.Move(font, font + ".hidden");
            try
            {
                Console.SetError(error);
                // Main is non-public, static and takes no arguments, so it is found by reflection
                // and invoked with a null argument list.
                typeof(Game1).Assembly.GetType("FantasyLand.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
            finally
            {
                Console.SetError(stderr);
                File.Move(font + ".hidden", font);
            }

            Assert.Contains("Oh Shit!", error.ToString());
            Assert.Contains("Exception Details:", error.ToString());
            Assert.Contains("GameFont", error.ToString());
        }

        [Fact]
        public void FullScreenToggleReloadsTheSprites()
        {
            int toggles = 0;
            // Each step toggles full screen and the next one checks that frame 17 of the sheet is
            // still undisposed, four times over. maxFrames is raised to 4000 to leave room for the
            // reloads.
            var run = GameRunner.Play(game =>
            {
                var sheet = SpriteCache.Instance["PlatformerArt-Redux"];
                Assert.False(sheet.GetFrame(17).IsDisposed);
                if (toggles == 4)
                {
                    return true;
                }

                game.ToggleFullScreen();
                toggles++;
                return false;
            }, maxFrames: 4000);
            Assert.True(run.Done);
        }

        [Fact]
        public void F11ShowsCountedFpsAndLpsAndTheDebugText()
        {
            int frames = 0;
            var before = Color.Transparent;
            var run = GameRunner.Play(game =>
            {
                if (frames++ == 0)
                {
                    Globals.DebugText = "Door failed";
                    GameRunner.SetKeys(Keys.F11);
                }

                // At least 90 steps must pass, and both the counted frames and logic updates per
                // second must be above zero.
                return frames > 90 && game.Fps > 0 && game.Lps > 0;
            }, game =>
            {
                // The overlay stands at the top right; the debug text is its third line.
                var y = 16 + 2.5f * Globals.GameFont.LineSpacing;
                // The scan counts pixels that differ from the level's background colour along row
                // y, from mid-screen to 16 pixels short of the right edge. Row y is two and a half
                // font lines below y 16, the middle of the overlay's third line.
                var changed = Enumerable.Range(game.VirtWidth / 2, game.VirtWidth / 2 - 16).Count(x => GameRunner.PixelAt(game, x, y) != Globals.Level.BackgroundColor);
                // The first two draws are exempt, since F11 is pressed only in the first step.
                Assert.True(frames < 2 || changed > 0);
            });
            Assert.True(run.Done);
        }
    }
}
