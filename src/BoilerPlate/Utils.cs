using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;

namespace FantasyLand.BoilerPlate
{
    /// <summary>
    /// Shared helpers: random values, interpolation, rectangle moves and overlap, stepwise
    /// movement against obstacles, and the maps that ship inside the game.
    /// </summary>
    public static class Utils
    {
        public const double DegreesToRadians = Math.PI / 180;

        /// <summary>
        /// Thread safe, since sprites load and particles update off the game thread.
        /// </summary>
        public static Random Rnd { get; } = Random.Shared;

        public static T Next<T>(this Random rnd, params T[] items)
        {
            return items[rnd.Next(items.Length)];
        }

        public static double NextDouble(this Random rnd, double min, double max)
        {
            return min + rnd.NextDouble() * (max - min);
        }

        public static float NextFloat(this Random rnd, float min, float max)
        {
            return (float)rnd.NextDouble(min, max);
        }

        public static Vector2 NextVector2(this Random rnd, float minX, float maxX, float minY, float maxY)
        {
            return new Vector2(rnd.NextFloat(minX, maxX), rnd.NextFloat(minY, maxY));
        }

        public static Color Lerp(Color from, Color to, float amount)
        {
            return Color.Lerp(from, to, amount);
        }

        public static float Lerp(float from, float to, float amount)
        {
            return from + (to - from) * amount;
        }

        public static double Lerp(double from, double to, double amount)
        {
            return from + (to - from) * amount;
        }

        /// <summary>
        /// Where value lies between min and max: min gives 0, max gives 1.
        /// </summary>
        public static float GetPercent(float min, float max, float value)
        {
            return (value - min) / (max - min);
        }

        /// <summary>
        /// Multiplies each channel, so a white tint keeps the colour and a transparent one hides it.
        /// </summary>
        public static Color Tint(Color color, Color tint)
        {
            return new Color(color.R * tint.R / 255, color.G * tint.G / 255, color.B * tint.B / 255, color.A * tint.A / 255);
        }

        /// <summary>
        /// True when the two rectangles share at least one pixel; touching edges do not count.
        /// </summary>
        public static bool CollidesWith(this Rectangle rect, Rectangle other)
        {
            return rect.Intersects(other);
        }

        public static Rectangle Move(this Rectangle rect, int x, int y)
        {
            return new Rectangle(rect.X + x, rect.Y + y, rect.Width, rect.Height);
        }

        public static Rectangle Move(this Rectangle rect, Vector2 offset)
        {
            return rect.Move((int)Math.Round(offset.X), (int)Math.Round(offset.Y));
        }

        /// <summary>
        /// Moves the rectangle by its own size in the direction, so it covers the next step; with
        /// onFloor it also goes one pixel down, onto whatever that step would stand on.
        /// </summary>
        public static Rectangle Move(this Rectangle rect, Direction direction, bool onFloor)
        {
            var offset = direction.GetDirectionOffset();
            return rect.Move((int)offset.X * rect.Width, (int)offset.Y * rect.Height + (onFloor ? 1 : 0));
        }

        /// <summary>
        /// Screen coordinates: Down is +Y. Right2 and Left2 reach two pixels.
        /// </summary>
        public static Vector2 GetDirectionOffset(this Direction direction)
        {
            switch (direction)
            {
                case Direction.Up: return new Vector2(0, -1);
                case Direction.Down: return new Vector2(0, 1);
                case Direction.Left: return new Vector2(-1, 0);
                case Direction.Right: return new Vector2(1, 0);
                case Direction.NW: return new Vector2(-1, -1);
                case Direction.NE: return new Vector2(1, -1);
                case Direction.SW: return new Vector2(-1, 1);
                case Direction.SE: return new Vector2(1, 1);
                case Direction.Left2: return new Vector2(-2, 0);
                case Direction.Right2: return new Vector2(2, 0);
                default: return Vector2.Zero;
            }
        }

        /// <summary>
        /// Walks from location toward location + velocity at most one pixel at a time; each axis
        /// stops at its own obstacle, so a thing slides along floors and walls.
        /// </summary>
        public static Vector2 AddVectorsUntil(Vector2 location, Vector2 velocity, Func<Vector2, bool> blocked)
        {
            return AddVectorsUntil(location, velocity, blocked, 1, false);
        }

        /// <summary>
        /// The same for particles: steps of up to four pixels, and both axes stop at the first
        /// obstacle.
        /// </summary>
        public static Vector2 AddVectorsUntilQuickly(Vector2 location, Vector2 velocity, Func<Vector2, bool> blocked)
        {
            return AddVectorsUntil(location, velocity, blocked, 4, true);
        }

        private static Vector2 AddVectorsUntil(Vector2 location, Vector2 velocity, Func<Vector2, bool> blocked, float stepLength, bool stopAtFirst)
        {
            var steps = (int)Math.Ceiling(Math.Max(Math.Abs(velocity.X), Math.Abs(velocity.Y)) / stepLength);
            if (steps == 0)
            {
                return location;
            }

            var step = velocity / steps;
            for (int i = 0; i < steps && step != Vector2.Zero; i++)
            {
                if (stopAtFirst)
                {
                    if (blocked(location + step))
                    {
                        break;
                    }

                    location += step;
                    continue;
                }

                if (step.X != 0 && blocked(new Vector2(location.X + step.X, location.Y)))
                {
                    step.X = 0;
                }

                location.X += step.X;
                if (step.Y != 0 && blocked(new Vector2(location.X, location.Y + step.Y)))
                {
                    step.Y = 0;
                }

                location.Y += step.Y;
            }

            return location;
        }

        public static void RandomlyReduce<T>(List<T> list, int max)
        {
            while (list.Count > max)
            {
                list.RemoveAt(Rnd.Next(list.Count));
            }
        }

        public static int NextLine(this SpriteFont font, int y)
        {
            return y + font.LineSpacing;
        }

        /// <summary>
        /// Maps ship inside the game's assembly under their file names.
        /// </summary>
        public static string LoadResourceText(string fileName)
        {
            using (var stream = typeof(Utils).Assembly.GetManifestResourceStream(fileName))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("No map ships under this name.", fileName);
                }

                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
