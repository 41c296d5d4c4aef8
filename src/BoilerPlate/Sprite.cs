/*
 * Cuts a sprite sheet into frames of equal size and copies each frame into its own texture. The
 * constructor reads all of the sheet's pixels once, then walks the frame slots left to right and
 * row by row through GetSourceRect. It stores only frames that have a visible pixel. GetFrame then
 * returns frames by a wrapped index until Dispose drops them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FantasyLand.BoilerPlate
{
    public class Sprite : IDisposable
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Count { get; private set; }
        public int OffsetX { get; private set; }
        public int OffsetY { get; private set; }

        public void Dispose()
        {
            if (textures != null)
            {
                foreach (var tex in textures.Values)
                    tex.Dispose();

                textures = null;
            }
        }

        private Dictionary<int, Texture2D> textures = new Dictionary<int, Texture2D>();

        /// <summary>
        /// The default offsets centre the frame, so a 64×64 frame gives -32, -32; integer division
        /// truncates toward zero, so a width of 375 gives -187.
        /// </summary>
        public Sprite(ContentManager content, string assetName, int spriteWidth, int spriteHeight, int spriteCount) : this(content, assetName, spriteWidth, spriteHeight, spriteCount, spriteWidth / -2, spriteHeight / -2) { }

        public Sprite(ContentManager content, string assetName, int spriteWidth, int spriteHeight, int spriteCount, int offsetX, int offsetY)
        {
            Width = spriteWidth;
            Height = spriteHeight;
            Count = spriteCount;
            OffsetX = offsetX;
            OffsetY = offsetY;

            // The sheet belongs to the ContentManager, which hands the same texture back on the
            // next load, so it is not disposed here.
            var tex = content.Load<Texture2D>(assetName);
            {
                Color[] texData = new Color[tex.Width * tex.Height];
                tex.GetData(texData);

                // One buffer is reused for every frame; each frame rewrites all Width×Height
                // pixels, so nothing carries over from the frame before.
                Color[] thisSprite = new Color[Width * Height];

                for (int i = 0; i < Count; i++)
                {
                    var rect = GetSourceRect(i, tex);
                    // Running past the bottom of the sheet ends the loop and shrinks Count to the
                    // frames found, which lets a caller pass int.MaxValue.
                    if (rect.Top >= tex.Height)
                    {
                        Count = i;
                        break;
                    }

                    for (int y = 0, sourceY = rect.Top; y < rect.Height; y++, sourceY++)
                    {
                        var thisOffset = y * Width;
                        var sourceOffset = sourceY * tex.Width;

                        for (int x = 0, sourceX = rect.Left; x < rect.Width; x++, sourceX++)
                            thisSprite[thisOffset + x] = texData[sourceOffset + sourceX];
                    }

                    // A fully transparent frame gets no texture, so GetFrame returns null for it.
                    if (thisSprite.Where(c => c.A > 0).Any())
                    {
                        textures[i] = new Texture2D(tex.GraphicsDevice, Width, Height);
                        textures[i].SetData(thisSprite);
                    }
                }
            }
        }

        public Texture2D GetFrame(int idx)
        {
            if (textures != null)
            {
                idx = KeepInRange(idx);

                if (textures.ContainsKey(idx))
                    return textures[idx];
            }

            return null;
        }

        /// <summary>
        /// Wraps any index into 0..Count-1; with Count 30, -1 gives 29 and 31 gives 1.
        /// </summary>
        private int KeepInRange(int idx)
        {
            while (idx < 0)
                idx += Count;

            idx %= Count;
            return idx;
        }

        /// <summary>
        /// Frames run left to right and wrap onto the next row: with 64-wide frames on a 256-wide
        /// sheet, index 5 starts at left 64, top 64.
        /// </summary>
        private Rectangle GetSourceRect(int idx, Texture2D masterTexture)
        {
            idx = KeepInRange(idx);

            int left = Width * idx;
            int top = 0;

            while (left >= masterTexture.Width)
            {
                left -= masterTexture.Width;
                top += Height;
            }

            return new Rectangle(left, top, Width, Height);
        }      
    }
}
