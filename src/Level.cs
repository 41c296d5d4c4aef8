/*
 * Builds a tile-based level from an XML map resource and then runs it each frame. LoadLevel reads
 * the background color, the size, the tile layers, the spawn tiles and the command rectangles. It
 * then calls Reset, which spawns the player and enemies from the recorded spawn points. Update
 * moves the camera toward the player, then updates and prunes Things and then DamageZones, so
 * zones that things add in a frame are processed in that same frame. The Draw methods render
 * layers back to front through Globals sprite batches, each Begin paired with an End. CollidesWith
 * and CollidesWithLava answer collision queries against the tile maps and solid things.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using FantasyLand.BoilerPlate;
using FantasyLand.Things;

namespace FantasyLand
{
    /// <summary>
    /// Has only a private constructor, so instances come from LoadLevel, which fills every
    /// collection before Reset spawns the Things.
    /// </summary>
    public class Level
    {
        /// <summary>
        /// Tile edge in pixels, kept as both int and float so pixel math in either type needs no
        /// cast; the two values must stay equal.
        /// </summary>
        public const int iTileSize = 64;
        public const float fTileSize = 64;

        /// <summary>
        /// Pixel size is derived from the tile count, so a level 30 tiles wide is 30 * 64 = 1920
        /// pixels.
        /// </summary>
        public int PixelWidth
        {
            get
            {
                return Width * Level.iTileSize;
            }
        }

        public int PixelHeight
        {
            get
            {
                return Height * Level.iTileSize;
            }
        }

        /// <summary>
        /// The width of the level measured in tiles.
        /// </summary>
        public int Width
        {
            get;
            private set;
        }

        /// <summary>
        /// The height of the level measured in tiles.
        /// </summary>
        public int Height
        {
            get;
            private set;
        }

        /// <summary>
        /// The player in this level.
        /// </summary>
        public Player Player
        {
            get
            {
                // Returns the first Player in Things, or null when there is none; each read is a
                // linear search, and Update reads it several times per frame.
                return this.Things.Where(t => t is Player).FirstOrDefault() as Player;
            }
            set
            {
                // Walks backwards so RemoveAt does not shift unvisited entries, removing every
                // Player so at most one remains afterwards; assigning null just removes them.
                for (int iIter = this.Things.Count - 1; iIter >= 0; iIter--)
                {
                    if (this.Things[iIter] is Player)
                    {
                        this.Things.RemoveAt(iIter);
                    }
                }
                if (value != null)
                {
                    this.Things.Add(value);
                }
            }
        }

        /// <summary>
        /// All TileMaps
        /// </summary>
        public Dictionary<Layer, TileMap> TileMaps
        {
            get;
        } = new Dictionary<Layer, TileMap>();

        /// <summary>
        /// Yields the layers that have a tile map, ordered by the enum's integer value rather than
        /// by load order; the Things layer never appears because LoadLevel keeps it out of
        /// TileMaps.
        /// </summary>
        public IEnumerable<Layer> Layers
        {
            get
            {
                foreach (var layer in this.TileMaps.Keys.OrderBy(k => (int)k))
                {
                    yield return layer;
                }
            }
        }

        /// <summary>
        /// Each entry pairs a tile index from the Things layer with the pixel center of its cell;
        /// Reset turns recognized indices into Things and ignores the rest.
        /// </summary>
        public List<Tuple<int, Vector2>> EntitySpawnPoints
        {
            get;
        } = new List<Tuple<int, Vector2>>();

        public List<Thing> Things
        {
            get;
        } = new List<Thing>();

        /// <summary>
        /// Update prunes zones once they stop being alive; BlueJerk adds a new one on each of its
        /// updates.
        /// </summary>
        public List<DamageZone> DamageZones
        {
            get;
        } = new List<DamageZone>();

        public List<LevelCommand> Commands
        {
            get;
        } = new List<LevelCommand>();

        /// <summary>
        /// Default sky color, replaced when the map has a backgroundcolor attribute.
        /// </summary>
        public Color BackgroundColor = new Color(85, 170, 255, 255);



        private Level()
        {
        }

        /// <summary>
        /// Takes the first spawn point with index 228. Vector2.Zero doubles as the not-found
        /// result, which a real spawn point can't produce because every point sits at a cell
        /// center, at least (32, 32).
        /// </summary>
        private Vector2 FindPlayerStart()
        {
            var tp = EntitySpawnPoints.Where(t => t.Item1 == 228).FirstOrDefault();
            if (tp != null)
            {
                return tp.Item2;
            }
            else
            {
                return Vector2.Zero;
            }
        }

        public void Reset()
        {
            // Only Things are rebuilt here; DamageZones and Commands keep their contents,
            // including any commands a Jar has already removed from the list.
            this.Things.Clear();

            var playerStart = FindPlayerStart();
            // Skips the player when no start tile exists, which leaves Player null.
            if (playerStart != Vector2.Zero)
            {
                Things.Add(new Player() { Location = playerStart });
            }

            // Each index matches at most one branch, and continue skips the remaining checks;
            // unmatched indices spawn nothing.
            foreach (var tp in EntitySpawnPoints)
            {
                if (tp.Item1 == 229)
                {
                    var jerk = new BlueJerk();
                    jerk.Location = tp.Item2;
                    jerk.FixPosition(this);
                    Things.Add(jerk);
                    continue;
                }
                if (tp.Item1 == 230)
                {
                    var jar = new Jar();
                    // Moves from the cell center back to the cell's top-left corner, 32 pixels up
                    // and 32 pixels left.
                    jar.Location = tp.Item2 + new Vector2(-32, -32);
                    jar.FixPosition(this);
                    Things.Add(jar);
                    continue;
                }
                if (new[] { 14, 32, 50, 68 }.Contains(tp.Item1))
                {
                    var spinner = new Spinner();
                    spinner.Location = tp.Item2 + new Vector2(-32, -32);
                    // Indices 14 and 32 give dir -1, and 50 and 68 give 1; 14 and 68 give
                    // beamLength 5, and 32 and 50 give 4, so index 50 yields dir 1 with length 4.
                    spinner.dir = (tp.Item1 == 14 || tp.Item1 == 32) ? -1 : 1;
                    spinner.beamLength = (tp.Item1 == 14 || tp.Item1 == 68) ? 5 : 4;
                    this.Things.Add(spinner);
                    continue;
                }
            }
        }

        /// <summary>
        /// Loads a level from the specified file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static Level LoadLevel(string fileName)
        {
            // Single throws unless the document holds exactly one map element.
            var root = XDocument.Parse(Utils.LoadResourceText(fileName)).Descendants(XName.Get("map")).Single();
            var level = new Level();

            var color = root.Attribute(XName.Get("backgroundcolor"))?.Value;
            if (!string.IsNullOrEmpty(color))
            {
                // A value such as #336699 parses to 0x336699, giving R 0x33, G 0x66 and B 0x99;
                // with eight digits, the masks drop the top byte.
                color = color.TrimStart('#');

                int i = int.Parse(color, System.Globalization.NumberStyles.HexNumber);
                byte B = (byte)((i) & 255);
                byte R = (byte)((i >> 16) & 255);
                byte G = (byte)((i >> 8) & 255);

                level.BackgroundColor = new Color(R, G, B);
            }

            // Width and height must each appear exactly once; they drive PixelWidth and
            // PixelHeight.
            level.Width = int.Parse(root.Attributes(XName.Get("width")).Single().Value);
            level.Height = int.Parse(root.Attributes(XName.Get("height")).Single().Value);

            foreach (var e in root.Descendants(XName.Get("layer")))
            {
                var name = e.Attributes(XName.Get("name")).Single().Value;
                // Layer names must match a Layer member exactly or Enum.Parse throws; a repeated
                // name overwrites the earlier map.
                var layer = (Layer)Enum.Parse(typeof(Layer), name);
                var width = int.Parse(e.Attributes(XName.Get("width")).Single().Value);
                var height = int.Parse(e.Attributes(XName.Get("height")).Single().Value);
                var csv = e.Descendants(XName.Get("data")).Single().Value;
                var map = TileMap.ParseCsv(width, height, csv);

                // The Things layer holds spawn markers, not drawable tiles, so its cells become
                // spawn points and the layer is never stored in TileMaps.
                if (layer == Layer.Things)
                {
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            var index = map[x, y];
                            // -1 marks an empty cell; any other index records the cell center, so
                            // cell (2, 3) becomes (160, 224).
                            if (index != -1)
                            {
                                level.EntitySpawnPoints.Add(new Tuple<int, Vector2>(index, new Vector2(x * Level.iTileSize + 32, y * Level.iTileSize + 32)));
                            }
                        }
                    }
                }
                else
                {
                    level.TileMaps[layer] = map;
                }
            }

            // Only object groups whose name equals COMMANDS in any case are read; a group without
            // a name attribute makes the Value access throw.
            var commandList = root.Descendants("objectgroup")
                .Where(e => e.Attribute(XName.Get("name")).Value.ToUpperInvariant() == "COMMANDS");

            foreach (var commandElem in commandList.SelectMany(g => g.Descendants("object")))
            {
                // Coordinates use the invariant culture and Math.Round's default round-to-even, so
                // an x of 10.5 becomes 10 and 11.5 becomes 12. A missing name is passed as null,
                // but the type and all four bounds are required.
                var command = new LevelCommand(
                    commandElem.Attribute(XName.Get("name"))?.Value,
                    commandElem.Attribute(XName.Get("type")).Value,
                    new Rectangle((int)Math.Round(Double.Parse(commandElem.Attribute(XName.Get("x")).Value, System.Globalization.CultureInfo.InvariantCulture)),
                        (int)Math.Round(Double.Parse(commandElem.Attribute(XName.Get("y")).Value, System.Globalization.CultureInfo.InvariantCulture)),
                        (int)Math.Round(Double.Parse(commandElem.Attribute(XName.Get("width")).Value, System.Globalization.CultureInfo.InvariantCulture)),
                        (int)Math.Round(Double.Parse(commandElem.Attribute(XName.Get("height")).Value, System.Globalization.CultureInfo.InvariantCulture)))
                );
                // Each property becomes a string entry on the command that other code reads by
                // key, for example NormalText and PowerText1 in Jar.
                foreach (var property in commandElem.Descendants("property"))
                {
                    string key = property.Attribute(XName.Get("name")).Value;
                    string value = property.Attribute(XName.Get("value")).Value;
                    command[key] = value;
                }
                level.Commands.Add(command);
            }

            // Reset runs last because the Jars and BlueJerks it spawns call FixPosition with the
            // finished level.
            level.Reset();
            return level;
        }

        private static readonly Layer[] LavaLayers = new[] {
            Layer.Foreground, Layer.Foreground1, Layer.Foreground2, Layer.Foreground3
        };

        /// <summary>
        /// Returns the rectangle of the first lava tile the rect touches, or Rectangle.Empty. The
        /// top flag stays set across tiles and layers once any lava tile starts above rect.Top. A
        /// lava tile level with or below the rect's top therefore counts only after such a tile has
        /// been seen in scan order.
        /// </summary>
        public Rectangle CollidesWithLava(Rectangle rect)
        {
            bool top = false;
            foreach (var layer in Level.LavaLayers)
            {
                if (this.TileMaps.ContainsKey(layer))
                {
                    foreach (var tile in this.TileMaps[layer].GetTilesInArea(rect))
                    {
                        if (tile.Index != TileMap.Lava)
                        {
                            continue;
                        }
                        if (rect.Top > tile.Location.Top)
                        {
                            top = true;
                        }
                        if (top && tile.Location.CollidesWith(rect))
                        {
                            return tile.Location;
                        }
                    }
                }
            }

            return Rectangle.Empty;
        }

        public bool CollidesWith(Rectangle rect, Thing owner)
        {
            // Indexes Layer.Level directly, so a map without that layer throws
            // KeyNotFoundException here.
            if (this.TileMaps[Layer.Level].CollidesWith(rect))
            {
                return true;
            }

            // Only solid, living things block, and owner is skipped so a thing never collides with
            // itself.
            foreach (var thing in this.Things.Where(t => t.IsSolid && t.IsAlive))
            {
                if (owner == thing)
                {
                    continue;
                }

                if (rect.CollidesWith(thing.CurrentHitBox))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Lazy filter that matches a CommandType of Door in any case.
        /// </summary>
        public IEnumerable<LevelCommand> Doors
        {
            get
            {
                foreach (var cmd in this.Commands)
                {
                    if ("Door".Equals(cmd.CommandType, StringComparison.OrdinalIgnoreCase))
                    {
                        yield return cmd;
                    }
                }
            }
        }

        public void Update()
        {
            if (this.Player != null && Globals.Camera != null)
            {
                // While PanCameraCount is positive, the camera pans one step per frame and the
                // count drops by one. The count is zeroed as soon as PanTowards reports arrival,
                // and after that the camera snaps to the player each frame.
                if (this.Player.PanCameraCount > 0)
                {
                    if (Globals.Camera.PanTowards(this.Player.Location))
                    {
                        this.Player.PanCameraCount = 0;
                    }
                    else
                    {
                        this.Player.PanCameraCount--;
                    }
                }
                else
                {
                    Globals.Camera.ForceLookAt(this.Player.Location);
                }
            }

            // Walks backwards so removals don't skip entries; things appended during this loop sit
            // above the start index and get their first update next frame.
            for (int iIter = this.Things.Count - 1; iIter >= 0; iIter--)
            {
                var thing = this.Things[iIter];
                if (thing != null && thing.IsAlive)
                {
                    thing.Update(this);
                }

                // Dead things are removed after their own update, and their splat particles go to
                // the global particle list.
                if (thing == null || !thing.IsAlive)
                {
                    this.Things.RemoveAt(iIter);
                    if (thing != null)
                    {
                        Globals.Particles.AddRange(thing.GetSplat());
                    }
                }
            }

            // Runs after the Things loop, so zones that things added this frame are updated before
            // the frame ends.
            for (int iIter = this.DamageZones.Count - 1; iIter >= 0; iIter--)
            {
                var dz = this.DamageZones[iIter];
                if (dz != null && dz.IsAlive)
                {
                    dz.Update(this);
                }
                
                if (dz == null || !dz.IsAlive)
                {
                    this.DamageZones.RemoveAt(iIter);
                }
            }
        }

        /// <summary>
        /// Skips layers with no tile map. It draws only the tiles inside the camera's tiled
        /// viewport, all from one tile sheet with the tile index as the frame.
        /// </summary>
        private void DrawLayer(Layer layer, RenderSpace renderSpace)
        {
            if (!this.Layers.Contains(layer))
            {
                return;
            }

            var sb = Globals.BeginSpriteBatch(renderSpace);
            {
                var tileSprite = SpriteCache.Instance["PlatformerArt-Redux"];
                foreach (var tile in this.TileMaps[layer].GetTilesInArea(Globals.Camera.GetTiledViewport()))
                {
                    sb.DrawSprite(tileSprite, tile.Index, tile.Location.Left, tile.Location.Top, Color.White);
                }
            }
            Globals.EndSpriteBatch();
        }

        public void DrawBackground()
        {
            // Drawn farthest first so nearer layers paint over them.
            this.DrawLayer(Layer.Background3, RenderSpace.CameraBackground);
            this.DrawLayer(Layer.Background2, RenderSpace.CameraBackground);
            this.DrawLayer(Layer.Background1, RenderSpace.CameraLevel);
            this.DrawLayer(Layer.Background, RenderSpace.CameraLevel);
        }

        public void DrawLevel()
        {
            this.DrawLayer(Layer.Level, RenderSpace.CameraLevel);
        }

        public void DrawForeground()
        {
            this.DrawLayer(Layer.Foreground3, RenderSpace.CameraLevel);
            this.DrawLayer(Layer.Foreground2, RenderSpace.CameraLevel);
            this.DrawLayer(Layer.Foreground1, RenderSpace.CameraForeground);
            this.DrawLayer(Layer.Foreground, RenderSpace.CameraForeground);
        }

        /// <summary>
        /// Draws all non-player things in one batch, then the living player in a separate later
        /// batch, so the player appears on top of them.
        /// </summary>
        public void DrawEntities(Layer layer)
        {
            {
                var sb = Globals.BeginSpriteBatch(RenderSpace.CameraLevel);
                foreach (var thing in this.Things)
                {
                    if (thing is Player)
                    {
                        continue;
                    }

                    thing?.Draw(sb, layer);
                }
                Globals.EndSpriteBatch();
            }

            var player = this.Player;
            if (player != null && player.IsAlive)
            {
                var sb = Globals.BeginSpriteBatch(RenderSpace.CameraLevel);
                player.Draw(sb, layer);
                Globals.EndSpriteBatch();
            }
        }
    }
}
