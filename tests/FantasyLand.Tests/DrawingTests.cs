/*
 * These tests drive a real Game1 through GameRunner.Play. In each frame's update, step either
 * changes game state or reports completion. The draw callback then runs after the game has drawn
 * that frame and reads single back-buffer pixels through GameRunner.PixelAt. A failing assertion
 * inside either callback is captured by the driver and rethrown once the game has exited.
 */
using System;
using System.Linq;
using FantasyLand.BoilerPlate;
using Microsoft.Xna.Framework;
using Xunit;

namespace FantasyLand.Tests
{
    /// <summary>
    /// What reaches the screen: PrimitiveBatch's shapes through PrimitiveEffect, particles and
    /// the hearts.
    /// </summary>
    public class DrawingTests
    {
        /// <summary>
        /// Alpha is ignored, and each of R, G and B may differ from the expected value by up to 9.
        /// </summary>
        private static void AssertColor(Color expected, Color actual)
        {
            Assert.True(Math.Abs(expected.R - actual.R) < 10 && Math.Abs(expected.G - actual.G) < 10 && Math.Abs(expected.B - actual.B) < 10, $"expected {expected}, got {actual}");
        }

        [Fact]
        public void PrimitiveBatchFillsItsShapesInsideTheCameraBounds()
        {
            var drawn = false;
            // Done becomes true only on the update after a draw has run through every assertion,
            // because step just returns the flag set at the end of draw.
            Assert.True(GameRunner.Play(game => drawn, game =>
            {
                var camera = new Camera(game.VirtWidth, game.VirtHeight, game.BackBufferWidth, game.BackBufferHeight);
                camera.SetBounds(0, 0, 600, game.VirtHeight);
                camera.ForceLookAt(game.VirtWidth / 2, game.VirtHeight / 2);
                game.GraphicsDevice.Clear(Color.Black);
                var pb = Globals.PrimitiveBatch;
                pb.Begin(camera);
                pb.FillRectangle(100, 100, 200, 200, Color.Red);
                pb.FillCircle(400, 150, 50, Color.Lime);
                pb.FillRectangleRotated(100, 400, 300, 420, Color.Blue, 100, 410, Math.PI / 2);
                pb.FillRectangle(550, 300, 700, 350, Color.Yellow);
                pb.End();

                // The bounds are narrower than the view, so the camera centres on them.
                Color At(float x, float y) => GameRunner.PixelAt(game, x - (float)camera.GX + game.VirtWidth / 2, y);
                // Red fills 100..200 on both axes, so (150,150) is inside it and (210,150) is just
                // past its right edge.
                AssertColor(Color.Red, At(150, 150));
                AssertColor(Color.Black, At(210, 150));
                AssertColor(Color.Lime, At(400, 150));
                // (358,108) lies inside the circle's bounding square but sqrt(42²+42²) ≈ 59 from
                // the centre, beyond the radius of 50.
                AssertColor(Color.Black, At(358, 108));
                // The 200 by 20 bar is turned a quarter turn about (100,410), so it runs down from
                // y 400 to about 600. (100,550) is on it, while (250,410), on the unturned bar,
                // stays black.
                AssertColor(Color.Blue, At(100, 550));
                AssertColor(Color.Black, At(250, 410));
                // The yellow rectangle spans x 550..700, but the camera bounds end at 600, so x
                // 590 shows yellow and x 610 is expected to stay black.
                AssertColor(Color.Yellow, At(590, 325));
                AssertColor(Color.Black, At(610, 325));

                // With RenderStatic the shape shows the noise texture's random static.
                pb.Begin(camera, true);
                pb.FillRectangle(100, 100, 200, 200, Color.White);
                pb.End();
                // The 50 pixels from x 100 to 149 must hold more than 10 distinct colours, which a
                // flat white fill would not give.
                Assert.True(Enumerable.Range(100, 50).Select(x => At(x, 150)).Distinct().Count() > 10);
                drawn = true;
            }).Done);
        }

        [Fact]
        public void ParticlesFallFadeAndStopOnATile()
        {
            Assert.True(GameRunner.Play(game =>
            {
                // TTL 120 is spent over the 50 + 40 + 30 updates below, so the particle is dead
                // exactly after the last batch.
                var particle = new Particle { Location = new Vector2(300, 500), BaseColor = Color.White, Size = 4, TTL = 120 };
                for (int i = 0; i < 50; i++)
                {
                    particle.Update(Globals.Level);
                }

                // The floor of World-5x5 starts at y 640.
                Assert.InRange(particle.Location.Y, 634, 638);
                // After 50 updates the particle has landed but has not yet begun to fade.
                Assert.Equal(255, particle.CurrentColor.A);
                for (int i = 0; i < 40; i++)
                {
                    particle.Update(Globals.Level);
                }

                Assert.InRange(particle.Location.Y, 634, 638);
                // At 90 of its 120 updates it rests at the same height, partly faded.
                Assert.InRange(particle.CurrentColor.A, 100, 200);
                for (int i = 0; i < 30; i++)
                {
                    particle.Update(Globals.Level);
                }

                Assert.False(particle.IsAlive);
                Assert.Equal(0, particle.CurrentColor.A);
                return true;
            }).Done);
        }

        [Fact]
        public void HeartsShowFullHalfAndEmpty()
        {
            var full = new Color(220, 30, 30);
            var half = new Color(240, 140, 140);
            var empty = new Color(60, 60, 60);
            // A fractional remainder draws one half heart: 1.5 gives full, half, empty, and 0.2
            // gives half, empty, empty.
            var cases = new[] { (3.0, new[] { full, full, full }), (1.5, new[] { full, half, empty }), (0.2, new[] { half, empty, empty }) };
            int shown = -1;
            // Each update advances to the next case and sets its health, and the draw in that same
            // frame checks it. Once the last case has been drawn, the next update returns true.
            Assert.True(GameRunner.Play(game =>
            {
                if (shown == cases.Length - 1)
                {
                    return true;
                }

                Globals.Player.Health = cases[++shown].Item1;
                return false;
            }, game =>
            {
                if (shown >= 0)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        // The three hearts are sampled 40 virtual pixels apart, at x 32, 72 and
                        // 112, all on row 32.
                        AssertColor(cases[shown].Item2[i], GameRunner.PixelAt(game, 32 + 40 * i, 32));
                    }
                }
            }).Done);
        }
    }
}
