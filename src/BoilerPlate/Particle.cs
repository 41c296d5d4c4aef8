/*
 * A falling, fading point particle. Each Update uses up one tick of life, moves the particle while
 * checking its square hit box against the level, applies gravity and damping, and sets the colour
 * drawn by Draw.
 */
using System;
using Microsoft.Xna.Framework;

namespace FantasyLand.BoilerPlate {
    public class Particle {
        public Vector2 Location;
        public Vector2 Velocity;
        public Color BaseColor;
        public double Size;
        public double TTL;

        public bool IsAlive { get { return TTL > 0f; } }
        public Color CurrentColor { get; private set; }

        /// <summary>
        /// Square box centred on the location, e.g. Size 4 at (10,10) gives (8,8,4,4).
        /// </summary>
        private Rectangle GetHitBoxAt(Vector2 location) {
            var x = (int)Math.Round(location.X - Size / 2);
            var y = (int)Math.Round(location.Y - Size / 2);
            var n = (int)Math.Round(Size);
            return new Rectangle(x, y, n, n);
        }

        public void Update(Level level) {
            --TTL;

            Location = Utils.AddVectorsUntilQuickly(Location, Velocity, _loc => level.CollidesWith(GetHitBoxAt(_loc), null));
            // Gravity of 2 per tick is added before the 0.9 damping, so falling speed levels off
            // near 18.
            Velocity.Y += 2f;
            Velocity *= 0.9f;

            float lerp = 1;
            // Fades over the last 60 ticks, e.g. TTL 30 gives half of BaseColor.
            if (TTL < 60) {
                if (TTL <= 0f) {
                    lerp = 0;
                }
                else {
                    lerp = (float)(TTL / 60d);
                }
            }

            CurrentColor = Utils.Lerp(Color.Transparent, BaseColor, lerp);
        }

        public void Draw(PrimitiveBatch pb) {
            pb.DrawPoint(Location.X, Location.Y, CurrentColor, Size);
        }
    }
}
