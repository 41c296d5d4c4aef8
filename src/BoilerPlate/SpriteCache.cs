/*
 * Keeps one process-wide, case-insensitive map from asset name to Sprite. LoadSprites starts a
 * background reload that unloads the sprites and then builds every sheet again. A loading flag
 * lets only one reload run at a time. The indexer reads from whichever map is current, and Unload
 * disposes all sprites and swaps in an empty map.
 */
using Microsoft.Xna.Framework.Content;
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace FantasyLand.BoilerPlate
{
    public class SpriteCache
    {
        public static readonly SpriteCache Instance = new SpriteCache();

        private ConcurrentDictionary<string, Sprite> sprites = new ConcurrentDictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set under lock(this) in LoadSprites and cleared by the worker when it finishes, so a
        /// call made while a reload is running returns at once.
        /// </summary>
        private volatile bool loading;

        public bool Loaded { get; private set; }

        private SpriteCache()
        { }

        public void LoadSprites(ContentManager content)
        {
            // Not the sprites lock: the worker holds that while its textures wait on the game
            // thread, so a device reset calling in here would deadlock.
            lock (this)
            {
                if (loading)
                    return;

                loading = true;
            }

            // Runs off the calling thread; it calls Unload first because __loadSprites skips
            // everything while Loaded is still true.
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    Unload();
                    __loadSprites(content);
                }
                finally
                {
                    loading = false;
                }
            });
        }

        private void __loadSprites(ContentManager content)
        {
            // Loaded is checked both before and after taking the lock, so a second caller that had
            // to wait skips a load that is already done.
            if (!Loaded)
            {
                lock (sprites)
                {
                    if (!Loaded)
                    {
                        // Passing int.MaxValue relies on Sprite stopping at the last row of the
                        // sheet.
                        LoadSprite(content, "PlatformerArt-Redux", 64, 64, int.MaxValue, 0, 0);

                        // These offsets are one pixel off the default centring, which would give
                        // -187, -219.
                        LoadSprite(content, "MikeR-Body-Standing", 375, 438, 30, -186, -218);
                        LoadSprite(content, "MikeR-Body-Walking", 375, 438, 30, -186, -218);
                        LoadSprite(content, "MikeR-Arm-Standing", 375, 438, 30, -186, -218);
                        LoadSprite(content, "MikeR-Arm-Walking", 375, 438, 30, -186, -218);
                        LoadSprite(content, "MikeR-Arm-Stabbing", 600, 438, 18);

                        LoadSprite(content, "BlueJerk-Standing", 300, 270, 30);
                        LoadSprite(content, "BlueJerk-Walking", 300, 270, 30);

                        LoadSprite(content, "Taco-Jar", 64, 64, 30);
                        LoadSprite(content, "FreeStar", 64, 64, 30);
                        Loaded = true;
                    }
                }
            }
        }

        private void LoadSprite(ContentManager content, string assetName, int spriteWidth, int spriteHeight, int spriteCount, int offsetX, int offsetY)
        {
            // A sprite already stored under this name is disposed before it is replaced, so its
            // textures are freed.
            if (sprites.ContainsKey(assetName))
            {
                sprites[assetName]?.Dispose();
                sprites[assetName] = null;
            }

            sprites[assetName] = new Sprite(content, assetName, spriteWidth, spriteHeight, spriteCount, offsetX, offsetY);
        }

        private void LoadSprite(ContentManager content, string assetName, int spriteWidth, int spriteHeight, int spriteCount)
        {
            if (sprites.ContainsKey(assetName))
            {
                sprites[assetName]?.Dispose();
                sprites[assetName] = null;
            }

            sprites[assetName] = new Sprite(content, assetName, spriteWidth, spriteHeight, spriteCount);
        }

        public Sprite this[string assetName]
        {
            get
            {
                // Strips trailing .png repeatedly and ignores case, so "FreeStar.png.PNG" looks up
                // "FreeStar"; a name that is not found gives null.
                while (assetName.ToUpperInvariant().EndsWith(".PNG"))
                    assetName = assetName.Substring(0, assetName.Length - 4);

                if (sprites.TryGetValue(assetName, out var sprite))
                    return sprite;

                return null;
            }
        }

        public void Unload()
        {
            if (Loaded)
            {
                lock (sprites)
                {
                    if (Loaded)
                    {
                        foreach (var spr in sprites.Values)
                            spr?.Dispose();

                        // Replaced with an empty map and Loaded reset, so the next __loadSprites
                        // call fills it again.
                        sprites = new ConcurrentDictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);
                        Loaded = false;
                    }
                }
            }
        }
    }
}
