/*
 * Draws a rotating chain of beamLength tiles and makes each tile hurt the player.
 * BaseAnimationIndex is used as an angle in degrees that advances 1.8 per frame times dir, and
 * tile i sits i tile sizes from Location along that angle. Update turns every drawn tile into a
 * damage zone through the same CurrentSprites sequence, then runs the shared Thing physics.
 */
using System;
using System.Collections.Generic;
using FantasyLand.BoilerPlate;
using Microsoft.Xna.Framework;

namespace FantasyLand.Things
{
    public class Spinner : Thing
    {
        public int beamLength = 4;
        /// <summary>
        /// Multiplies AnimationSpeed, so its sign sets the turning direction and its size sets the
        /// turning rate.
        /// </summary>
        public double dir = 1;

        public override double MaxHealth
        {
            get
            {
                return 50;
            }
        }

        public override double AnimationSpeed
        {
            get { return 1.8 * dir; }
        }

        public override int BaseAnimationFrameCount
        {
            // 360 frames make BaseAnimationIndex wrap once per full turn in degrees.
            get { return 360; }
        }

        public override IEnumerable<Drawable> CurrentSprites
        {
            get
            {
                Sprite tileset = SpriteCache.Instance["PlatformerArt-Redux"];
                // Converts degrees to radians. Tile 0 has a zero offset, so it stays at the pivot.
                double rotation = BaseAnimationIndex * (Math.PI / 180);
                double cos = Math.Cos(rotation);
                double sin = Math.Sin(rotation);
                for (int i = 0; i < beamLength; i++)
                {
                    double dx = cos * (i * Level.iTileSize);
                    double dy = sin * (i * Level.iTileSize);
                    yield return new Drawable()
                    {
                        DrawLayer = Layer.Foreground,
                        FrameIdx = 32,
                        Sprite = tileset,
                        Offset = new Vector2((float)dx, (float)dy)
                    };
                }
            }
        }

        public override float Scale
        {
            get { return 1; }
        }

        /// <summary>
        /// A 62-pixel square inset one pixel from loc.
        /// </summary>
        public override Rectangle GetHitBoxAt(Vector2 _loc)
        {
            int sx = (int)Math.Round(_loc.X);
            int sy = (int)Math.Round(_loc.Y);

            return new Rectangle(sx + 1, sy + 1, 62, 62);
        }

        public override void Update(Level level)
        {
            foreach (Drawable drawable in CurrentSprites)
            {
                // Each tile's zone uses the hit box at Location plus that tile's offset. The
                // callback returns 1 for a Player and 0 for anything else.
                level.DamageZones.Add(new DamageZone
                (
                    this,
                    GetHitBoxAt(Location + drawable.Offset),
                    2,
                    (dz, thing) => thing is Player ? 1 : 0
                ));
            }
            base.Update(level);
        }
    }
}
