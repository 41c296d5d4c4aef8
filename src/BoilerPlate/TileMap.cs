/*
 * Stores a grid of tile indices in one row-major array, where out-of-range reads yield Empty and
 * out-of-range writes are ignored. ParseCsv fills the grid from comma-separated rows.
 * GetTilesInArea converts a pixel rectangle into the tile cells around it, and CollidesWith tests
 * that rectangle against those tiles.
 */
using System.IO;
using Microsoft.Xna.Framework;

namespace FantasyLand.BoilerPlate
{
	public class TileMap
	{
		/// <summary>
		/// Marks a cell with no tile; ParseCsv maps a CSV value of 0 to this.
		/// </summary>
		public const int Empty = -1;
		public const int EmptyButSolid = 0x24;
		public const int Lava = 0x17;

		private int[] _data;

		public struct GameTile
		{
			public int X;
			public int Y;
			public Rectangle Location;
			public int Index;
		}

		public int Width
		{
			get;
			private set;
		}

		public int Height
		{
			get;
			private set;
		}

		/// <summary>
		/// Row-major lookup: with Width 10, cell (3,2) is at 2*10+3 = 23. Coordinates outside the
		/// grid read as Empty and writes to them are dropped, so callers may probe past the edges.
		/// </summary>
		public int this[int x, int y]
		{
			get
			{
				if (x < 0)
				{
					return Empty;
				}
				else if (y < 0)
				{
					return Empty;
				}
				else if (x >= Width)
				{
					return Empty;
				}
				else if (y >= Height)
				{
					return Empty;
				}
				else
				{
					int idx = (y * Width) + x;
					return _data[idx];
				}
			}
			set
			{
				if (x < 0)
				{
					return;
				}
				else if (y < 0)
				{
					return;
				}
				else if (x >= Width)
				{
					return;
				}
				else if (y >= Height)
				{
					return;
				}
				int idx = (y * Width) + x;
				_data[idx] = value;
			}
		}

		public TileMap(int width, int height)
		{
			Width = width;
			Height = height;
			// Every cell is filled with Empty because the array's default of 0 would otherwise
			// read as a real tile index.
			_data = new int[width * height];
			for (int i = 0; i < _data.Length; ++i)
			{
				_data[i] = Empty;
			}
		}

		public static TileMap ParseCsv(int width, int height, string csvData)
		{
			TileMap tilemap = new TileMap(width, height);

			using (StringReader rdr = new StringReader(csvData))
			{
				int y = 0;
				while (rdr.Peek() >= 0)
				{
					// Blank lines are skipped without advancing y, so only non-empty lines become
					// rows.
					var line = (rdr.ReadLine() ?? "").Trim();
					if (!string.IsNullOrEmpty(line))
					{
						// Stray separators at the ends are stripped so that a trailing comma does
						// not yield an empty entry for int.Parse.
						line = line.Trim("\n\r, ".ToCharArray());

						int x = 0;
						foreach (var entry in line.Split(','))
						{
							// Values are shifted down by one, so "1" becomes index 0 and "0"
							// becomes Empty. Non-numeric entries make int.Parse throw, and columns
							// past Width are dropped by the indexer.
							tilemap[x, y] = int.Parse(entry) - 1;
							x++;
						}
						y++;
					}
				}
			}

			return tilemap;
		}

		/// <summary>
		/// Returns on the first overlapping tile; tiles with negative indices are skipped.
		/// </summary>
		public bool CollidesWith(Rectangle rect)
		{
			foreach (var tile in GetTilesInArea(rect))
			{
				if (tile.Index >= 0)
				{
					if (Utils.CollidesWith(rect, tile.Location))
					{
						return true;
					}
				}
			}
			return false;
		}

		public System.Collections.Generic.IEnumerable<GameTile> GetTilesInArea(Rectangle rect)
		{
			// The range reaches one extra cell above and to the left. With a tile size of 16 and
			// Left = 20, left = floor(1.25) - 1 = 0.
			int left = (int)System.Math.Floor(rect.Left / Level.fTileSize) - 1;
			int top = (int)System.Math.Floor(rect.Top / Level.fTileSize) - 1;
			int right = (int)System.Math.Ceiling(rect.Right / Level.fTileSize);
			int bottom = (int)System.Math.Ceiling(rect.Bottom / Level.fTileSize);
			// Out-of-grid cells read as Empty and are not yielded, so the range needs no clamping.
			// Results are produced lazily as the caller enumerates.
			for (int x = left; x <= right; ++x)
			{
				for (int y = top; y <= bottom; ++y)
				{
					var tile = this[x, y];
					if (tile != Empty)
					{
						yield return new GameTile
						{
							X = x,
							Y = y,
							Index = tile,
							Location = new Rectangle(x * Level.iTileSize, y * Level.iTileSize, Level.iTileSize, Level.iTileSize),
						};
					}
				}
			}
		}
	}
}
