/*
 * Tests the hero and the things of World-5x5 by placing them at known x positions and driving
 * updates with held keys: walking, jumping, wall sliding, punching, enemy patrols, spinner and
 * lava damage, and the double-jump jar. HeroAt is the shared setup that each test starts from. The
 * asserted ranges depend on the map's tile layout, with 64-pixel tiles, so wall tile 12 starts at
 * x 768. The hero's full health is 3: a jerk's touch takes 0.5, while the spinner and lava take 1
 * each.
 */
using System.Linq;
using FantasyLand.BoilerPlate;
using FantasyLand.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace FantasyLand.Tests
{
    /// <summary>
    /// The hero and the things of World-5x5, updated through Level.Update as Game1 does.
    /// </summary>
    public class ThingTests
    {
        /// <summary>
        /// Places the hero at x and y 500, settles him with FixPosition and runs two updates with
        /// no keys. The caller then reads his resting position and works from a grounded, idle
        /// hero.
        /// </summary>
        private static Player HeroAt(float x)
        {
            var hero = Globals.Player;
            hero.Location = new Vector2(x, 500);
            hero.FixPosition(Globals.Level);
            GameRunner.Hold();
            GameRunner.Updates(2);
            return hero;
        }

        [Fact]
        public void HeroWalksJumpsLandsAndStopsAtAWall()
        {
            Assert.True(GameRunner.Play(game =>
            {
                // Between the jar and the wall at tile 12 (x 768).
                var hero = HeroAt(720);
                // Every landing below is compared with this resting Y, within one pixel.
                var floorY = hero.Location.Y;
                GameRunner.Hold(Keys.Left);
                GameRunner.Updates(5);
                // Five updates of Left both move him and turn him to face left.
                Assert.True(hero.Location.X < 720);
                Assert.Equal(Direction.Left, hero.FacingDirection);

                GameRunner.Hold(Keys.Right);
                GameRunner.Updates(60);
                Assert.Equal(Direction.Right, hero.FacingDirection);
                // After 60 updates of Right his hitbox stops 0 to 8 pixels short of the wall at
                // 768, so the wall blocks him.
                Assert.InRange(hero.CurrentHitBox.Right, 760, 768);

                // Lifted beside the wall with Right still held, he slides down it to the floor.
                hero.Location.Y -= 100;
                GameRunner.Updates(30);
                Assert.InRange(hero.CurrentHitBox.Right, 760, 768);
                // Landing back within one pixel of floorY shows the slide ends on the same floor.
                Assert.InRange(hero.Location.Y, floorY - 1, floorY + 1);

                var camera = Globals.Camera.GetViewport();
                // The camera viewport is clamped inside the level: left and top not below 0,
                // bottom not past PixelHeight.
                Assert.True(camera.Left >= 0 && camera.Top >= 0 && camera.Bottom <= Globals.Level.PixelHeight);

                // A short press jumps lower than a long one, and both land on the floor.
                float Jump(int frames)
                {
                    // Y grows downward, so the highest point of the jump is the smallest Y seen.
                    var top = hero.Location.Y;
                    GameRunner.Hold(Keys.Space);
                    // Calls Level.Update directly for 60 frames so the height can be sampled every
                    // frame. Space is released after the given number of frames.
                    for (int i = 0; i < 60; i++)
                    {
                        if (i == frames)
                        {
                            GameRunner.Hold();
                        }

                        Globals.Level.Update();
                        top = System.Math.Min(top, hero.Location.Y);
                    }

                    Assert.InRange(hero.Location.Y, floorY - 1, floorY + 1);
                    Assert.True(hero.ImmediateBump[Direction.Down]);
                    // Jump height in pixels above the floor, always positive for a real jump.
                    return floorY - top;
                }

                var shortJump = Jump(3);
                var longJump = Jump(20);
                // Holding Space for 20 frames must rise over 50 pixels more than holding it for 3,
                // and more than one 64-pixel tile.
                Assert.True(longJump > shortJump + 50);
                Assert.True(longJump > 64);
                return true;
            }).Done);
        }

        [Fact]
        public void PunchKillsABlueJerkIntoASplat()
        {
            Assert.True(GameRunner.Play(game =>
            {
                var jerk = Globals.Level.Things.OfType<BlueJerk>().Single();
                // 80 pixels to the left of the jerk, so a punch toward it can reach it.
                var hero = HeroAt(jerk.Location.X - 80);
                // Cleared first, so the NotEmpty check below can only pass on particles from the
                // kill.
                Globals.Particles.Clear();
                GameRunner.Hold(Keys.X);
                GameRunner.Updates(30);
                Assert.DoesNotContain(jerk, Globals.Level.Things);
                // X is still held after the punch ended, and that leaves no attack zone behind.
                Assert.DoesNotContain(Globals.Level.DamageZones, dz => dz.Owner == hero);
                Assert.NotEmpty(Globals.Particles);
                Assert.True(hero.IsAlive);
                return true;
            }).Done);
        }

        [Fact]
        public void BlueJerkTurnsAtTheLedgeAndTheWallAndHurtsTheHero()
        {
            Assert.True(GameRunner.Play(game =>
            {
                // Parked at x 200, away from the jerk's platform, so he stays out of its patrol.
                var hero = HeroAt(200);
                var jerk = Globals.Level.Things.OfType<BlueJerk>().Single();

                // It walks right to its platform's ledge (x 1088), pauses and turns.
                var maxX = jerk.CurrentHitBox.Right;
                // Advances one update at a time while the jerk faces right, capped at 900 updates
                // so a jerk that never turns ends the loop.
                for (int i = 0; i < 900 && jerk.FacingDirection == Direction.Right; i++)
                {
                    GameRunner.Updates(1);
                    maxX = System.Math.Max(maxX, jerk.CurrentHitBox.Right);
                }

                // Its right edge peaks within a couple of pixels of the ledge at 1088, and it is
                // still grounded, so it turns instead of walking off.
                Assert.InRange(maxX, 1080, 1090);
                Assert.True(jerk.ImmediateBump[Direction.Down]);

                // Then left to the wall (x 832), where it turns again.
                var minX = jerk.CurrentHitBox.Left;
                for (int i = 0; i < 900 && jerk.FacingDirection == Direction.Left; i++)
                {
                    GameRunner.Updates(1);
                    minX = System.Math.Min(minX, jerk.CurrentHitBox.Left);
                }

                // Its left edge gets no closer than 830 to 836 to the wall at 832 before it faces
                // right again.
                Assert.InRange(minX, 830, 836);
                Assert.Equal(Direction.Right, jerk.FacingDirection);

                // Touching it costs half a heart, then the hero is immune a while.
                hero.Location = jerk.Location;
                GameRunner.Updates(1);
                // Health goes from 3 to 2.5, half a heart.
                Assert.Equal(2.5, hero.Health);
                Assert.True(hero.Immune);
                hero.Location = jerk.Location;
                // A second touch while Immune is set leaves health at 2.5.
                GameRunner.Updates(1);
                Assert.Equal(2.5, hero.Health);
                // Contact hurts only the hero; the jerk survives it.
                Assert.True(jerk.IsAlive);
                return true;
            }).Done);
        }

        [Fact]
        public void SpinnerHurtsOnlyTheHero()
        {
            Assert.True(GameRunner.Play(game =>
            {
                var spinner = Globals.Level.Things.OfType<Spinner>().Single();
                var jerk = Globals.Level.Things.OfType<BlueJerk>().Single();
                // Settled 350 pixels to the right of the spinner, out of its reach, before the
                // checks.
                var hero = HeroAt(spinner.Location.X + 350);
                // The point 32 pixels right of the spinner's Location is where both checks place
                // their target.
                var pivot = spinner.Location + new Vector2(32, 0);
                jerk.Location = pivot;
                GameRunner.Updates(1);
                // One update at the pivot leaves the jerk at full health, so the spinner does not
                // damage it.
                Assert.Equal(jerk.MaxHealth, jerk.Health);
                // Moved away first so the jerk's own touch cannot account for the hero's health
                // drop below.
                jerk.Location = new Vector2(1100, 500);
                hero.Location.X = pivot.X;
                GameRunner.Updates(1);
                // Health goes from 3 to 2: a full heart, twice a jerk's touch.
                Assert.Equal(2, hero.Health);
                return true;
            }).Done);
        }

        [Fact]
        public void DoubleJumpJarShowsItsTextsRefillsHealthAndGrantsAJumpInTheAir()
        {
            Assert.True(GameRunner.Play(game =>
            {
                var hero = HeroAt(570);
                var jar = Globals.Level.Things.OfType<Jar>().First();
                // Standing beside the first jar shows its command's text.
                Assert.Equal("A jar! Punch it with X.", Globals.SignText);

                hero.Health = 1;
                GameRunner.Hold(Keys.X);
                // Ten updates of X smash the jar, refill health from 1 to 3 and grant the double
                // jump.
                GameRunner.Updates(10);
                Assert.True(jar.Smashed);
                Assert.Equal(3, hero.Health);
                Assert.True(hero.CanDoubleJump);

                // Each text follows when the one before has run out.
                Globals.SignTextTTL = 0;
                GameRunner.Updates(1);
                Assert.Equal("You can jump again in the air!", Globals.SignText);
                Globals.SignTextTTL = 0;
                GameRunner.Updates(1);
                Assert.Equal("Press jump once more while falling.", Globals.SignText);

                // Jump, let go, and press again in the air: he rises once more.
                GameRunner.Hold(Keys.Space);
                GameRunner.Updates(16);
                GameRunner.Hold();
                GameRunner.Updates(8);
                // 16 updates of Space and 8 released leave him in the air, off the ground.
                Assert.False(hero.ImmediateBump[Direction.Down]);
                Globals.Particles.Clear();
                GameRunner.Hold(Keys.Space);
                GameRunner.Updates(2);
                Assert.True(hero.Velocity.Y < 0);
                // Upward velocity (negative Y) and exactly 20 new particles mark the air jump,
                // since the particles were cleared just before.
                Assert.Equal(20, Globals.Particles.Count);
                return true;
            }).Done);
        }

        [Fact]
        public void LavaCostsAHeartAndReturnsTheHeroOrKillsHimOnHisLast()
        {
            Assert.True(GameRunner.Play(game =>
            {
                var hero = HeroAt(2162);
                // HeroAt(2162) rests on safe ground; this is where a lava hit returns him.
                var safe = hero.Location;
                hero.Location = new Vector2(2304, 600);
                GameRunner.Updates(20);
                // Lava costs a full heart, from 3 to 2, puts him back at the safe spot and emits
                // particles.
                Assert.Equal(2, hero.Health);
                Assert.Equal(safe, hero.Location);
                Assert.NotEmpty(Globals.Particles);

                hero.Health = 1;
                // Clearing ImmuneCounter lets the second lava touch count despite the first hit.
                hero.ImmuneCounter = 0;
                hero.Location = new Vector2(2304, 600);
                GameRunner.Updates(30);
                // With his last heart gone the hero is removed, so Globals.Player becomes null.
                Assert.Null(Globals.Player);
                return true;
            }).Done);
        }
    }
}
