/*
 * Tests loading the shipped .tmx maps and moving between them: map contents, stepping off the
 * right and left edges of the overworld, taking a door, and standing on a sign. Each test passes
 * GameRunner.Play a callback and asserts on Done. Multi-step tests keep a stage counter outside
 * the callback, return false to let the game advance, and check the next step on the following
 * call. UpAt is the shared way to use a door: it puts the hero there and presses Up through
 * ordinary updates.
 */
using System.IO;
using System.Linq;
using FantasyLand.BoilerPlate;
using FantasyLand.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace FantasyLand.Tests
{
    /// <summary>
    /// The maps that ship with the game, the overworld edges, doors and signs.
    /// </summary>
    public class LevelTests
    {
        [Fact]
        public void World5x5LoadsItsSpawnsCommandsAndColour()
        {
            Assert.True(GameRunner.Play(game =>
            {
                var level = Level.LoadLevel("World-5x5.tmx");
                Assert.Equal(new Color(0x87, 0xce, 0xeb), level.BackgroundColor);
                Assert.Single(level.Things.OfType<Player>());
                Assert.Single(level.Things.OfType<BlueJerk>());
                Assert.Single(level.Things.OfType<Spinner>());
                Assert.Equal(2, level.Things.OfType<Jar>().Count());
                // Jars appear both as things and as commands, so the command list is Sign, Jar,
                // Jar, Door in map order.
                Assert.Equal(new[] { "Sign", "Jar", "Jar", "Door" }, level.Commands.Select(c => c.CommandType));
                // The verbatim @"\n" is a backslash followed by n, so the sign text holds that
                // escape as two characters, not a line break.
                Assert.Contains(@"\n", level.Commands[0]["Text"]);
                Assert.Equal(level.PixelWidth, Level.LoadLevel("World-6x5.tmx").PixelWidth);
                // A map name with no file behind it raises FileNotFoundException instead of
                // returning an empty level.
                Assert.Throws<FileNotFoundException>(() => Level.LoadLevel("World-4x5.tmx"));
                return true;
            }).Done);
        }

        [Fact]
        public void WalkingPastTheRightEdgeMovesToWorld6x5WhoseRightEdgeHoldsTheHero()
        {
            int stage = 0;
            Assert.True(GameRunner.Play(game =>
            {
                var hero = Globals.Player;
                if (stage == 0)
                {
                    // Five pixels past the right edge is enough to trigger the overworld move on
                    // the next update.
                    hero.Location.X = Globals.Level.PixelWidth + 5;
                    stage = 1;
                    return false;
                }

                if (stage == 1)
                {
                    // Staged by this update, moved by the next.
                    Assert.Equal("World-6x5", Globals.NextOverworldPosition.ToString());
                    stage = 2;
                    return false;
                }

                if (stage == 2)
                {
                    Assert.Equal("World-6x5", Globals.CurrentOverworldPosition.ToString());
                    // He arrives at the left side of the new map, X between 0 and 10, and is
                    // already standing on ground.
                    Assert.InRange(hero.Location.X, 0, 10);
                    Assert.True(hero.ImmediateBump[Direction.Down]);
                    // Pushed past World-6x5's right edge, the final stage expects him to stay in
                    // the same map with X clamped to exactly PixelWidth.
                    hero.Location.X = Globals.Level.PixelWidth + 5;
                    stage = 3;
                    return false;
                }

                Assert.Equal("World-6x5", Globals.CurrentOverworldPosition.ToString());
                Assert.Equal(Globals.Level.PixelWidth, hero.Location.X);
                return true;
            }).Done);
        }

        [Fact]
        public void WalkingPastTheLeftEdgeOfTheWorldHoldsTheHeroAtZero()
        {
            Assert.True(GameRunner.Play(game =>
            {
                GameRunner.SetKeys(Keys.Left);
                // Left is held on every call, and the run ends only once X is clamped at 0 while
                // the overworld X is still 5, so the level never changed.
                return Globals.Player.Location.X == 0 && Globals.CurrentOverworldPosition.X == 5;
            }).Done);
        }

        [Fact]
        public void UpAtADoorMovesTheHeroToTheLinkedDoorAndABadLinkLeavesHimWithTheError()
        {
            int stage = 0;
            Assert.True(GameRunner.Play(game =>
            {
                var hero = Globals.Player;
                if (stage == 0)
                {
                    // Single throws unless the map has exactly one door.
                    var door = Globals.Level.Doors.Single();
                    door["LinkDoor"] = "NoSuchDoor";
                    UpAt(door);
                    // An unknown link target leaves NextLevel null and records the exception in
                    // DebugText, so the hero stays put.
                    Assert.Null(Globals.NextLevel);
                    Assert.Contains("InvalidOperationException", Globals.DebugText);
                    door["LinkDoor"] = "WestDoor";
                    UpAt(door);
                    stage = 1;
                    return false;
                }

                // Globals.Level is now the linked map, whose first door must be WestDoor and
                // overlap the hero's hitbox.
                var westDoor = Globals.Level.Doors.First();
                Assert.Equal("World-6x5", Globals.CurrentOverworldPosition.ToString());
                Assert.Equal("WestDoor", westDoor.Name);
                Assert.True(westDoor.Location.CollidesWith(hero.CurrentHitBox));
                return true;
            }).Done);
        }

        private static void UpAt(LevelCommand door)
        {
            var hero = Globals.Player;
            // Standing point is the door's top edge at its horizontal centre; FixPosition then
            // settles him against the level.
            hero.Location = new Vector2(door.Location.Center.X, door.Location.Top);
            hero.FixPosition(Globals.Level);
            hero.doorCounter = 0;
            // No keys for two updates and then Up for one, so Up is held in an update that follows
            // updates where it was up.
            GameRunner.Hold();
            GameRunner.Updates(2);
            GameRunner.Hold(Keys.Up);
            GameRunner.Updates(1);
        }

        [Fact]
        public void StandingOnASignShowsItsText()
        {
            Assert.True(GameRunner.Play(game =>
            {
                var sign = Globals.Level.Commands.Single(c => c.CommandType == "Sign");
                Globals.Player.Location.X = sign.Location.Center.X;
                return Globals.SignText == sign["Text"] && Globals.SignTextTTL > 0;
            }).Done);
        }
    }
}
