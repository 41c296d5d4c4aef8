/*
 * Keeps game-wide state in static fields used by Game1 and the level code. This covers the current
 * and queued overworld cell and level, the sign text and its countdown, shared graphics objects
 * and the particle list. The player is always read through the current level. BeginSpriteBatch
 * starts the shared sprite batch with a transform chosen by render space, and it must be paired
 * with EndSpriteBatch.
 */
namespace FantasyLand
{
    using System.Collections.Generic;

    using BoilerPlate;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    using Things;

    public static class Globals
    {
        public static OverworldPosition CurrentOverworldPosition;
        public static OverworldPosition NextOverworldPosition;
        public static Level NextLevel;

        public static string DebugText;
        public static string SignText;

        public static Texture2D Pixel;
        public static SpriteFont GameFont;
        public static SpriteBatch SpriteBatch;
        public static PrimitiveBatch PrimitiveBatch;
        public static Camera Camera;
        public static GraphicsDeviceManager Graphics;
        public static SamplerState SamplerState;

        /// <summary>
        /// Game1 updates these in parallel during update and removes null or dead ones while
        /// drawing.
        /// </summary>
        public static List<Particle> Particles { get; } = new List<Particle>();

        /// <summary>
        /// A count of updates left, not seconds.
        /// </summary>
        public static double SignTextTTL = 0;

        public static Level Level;

        /// <summary>
        /// Null whenever there is no level or the level has no player.
        /// </summary>
        public static Player Player => Level?.Player;

        public static SpriteBatch BeginSpriteBatch(RenderSpace renderSpace)
        {
            // Screen space uses only the camera's scale matrix; any other space multiplies in the
            // projection and the camera world matrix picked by the enum's integer value ahead of
            // that scale.
            var viewMatrix = Camera.SpriteBatchScaleMatrix;
            if (renderSpace != RenderSpace.Screen)
            {
                viewMatrix = Camera.SpriteBatchProjection * Camera.World[(int)renderSpace] * viewMatrix;
            }

            SpriteBatch.Begin(
                SpriteSortMode.Deferred,
                BlendState.AlphaBlend,
                SamplerState,
                null,
                null,
                null,
                viewMatrix);
            return SpriteBatch;
        }

        public static void EndSpriteBatch()
        {
            SpriteBatch.End();
        }
    }
}
