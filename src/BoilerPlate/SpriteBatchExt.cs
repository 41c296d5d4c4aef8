/*
 * Extension helpers for drawing text and sprites with a SpriteBatch, plus particle generation from
 * sprite pixels. Text sizes are cached per font and string, and that cache drives anchor
 * alignment. Outlined text stamps the text in the outline color over a square of pixel offsets and
 * then draws the main text at the original position. Sprite drawing and particle spawning share
 * the same scaled, rounded placement, and particles are sampled from the frame's visible texels.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FantasyLand.BoilerPlate
{
	public static class SpriteBatchExt
	{
		/// <summary>
		/// Keyed by font, then by exact text; entries are added on first measurement and never
		/// removed.
		/// </summary>
		static readonly Dictionary<SpriteFont, Dictionary<string, Vector2>> CachedMeasurements = new Dictionary<SpriteFont, Dictionary<string, Vector2>>();

		public static Vector2 MeasureStringFast(this SpriteFont font, string text)
		{
			if (CachedMeasurements.ContainsKey(font))
			{
				var textCache = CachedMeasurements[font];
				if (textCache.ContainsKey(text)) { return textCache[text]; }
			}
			else
			{
				// A new font gets an empty inner dictionary first so the store below can index
				// into it.
				CachedMeasurements.Add(font, new Dictionary<string, Vector2>());
			}

			var stringSize = font.MeasureString(text);
			CachedMeasurements[font][text] = stringSize;

			return stringSize;
		}

		static void AdjustPositionBasedOnAlignment(SpriteFont font, string text, TextAnchor alignment, ref Vector2 position)
		{
			// Zero or negative values fall back to TopLeft, which needs no measuring.
			if (alignment <= 0) { alignment = TextAnchor.TopLeft; }

			if (alignment != TextAnchor.TopLeft)
			{
				var textSize = MeasureStringFast(font, text);

				// HorizontalCenter wins over Right and VerticalCenter over Bottom when both are
				// set. A 100x20 text anchored at both centers at (200,50) is drawn from (150,40).
				if ((alignment & TextAnchor.HorizontalCenter) != 0)
				{
					position.X -= (textSize.X / 2);
				}
				else if ((alignment & TextAnchor.Right) != 0)
				{
					position.X -= textSize.X;
				}

				if ((alignment & TextAnchor.VerticalCenter) != 0)
				{
					position.Y -= (textSize.Y / 2);
				}
				else if ((alignment & TextAnchor.Bottom) != 0)
				{
					position.Y -= textSize.Y;
				}
			}
		}

		public static void DrawString(this SpriteBatch sb, SpriteFont font, string text, Vector2 position, Color color, float layerDepth = 0F)
		{
			sb.DrawString(font, text, position, color, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, layerDepth);
		}

		public static void DrawString(this SpriteBatch sb, SpriteFont font, string text, Vector2 position, TextAnchor alignment, Color color, float layerDepth = 0F)
		{
			AdjustPositionBasedOnAlignment(font, text, alignment, ref position);

			sb.DrawString(font, text, position, color, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, layerDepth);
		}

		public static void DrawOutlineString(this SpriteBatch sb, SpriteFont font, string text, Vector2 position, Color color, Color outlineColor, int outlineSize = 1, float layerDepth = 0F)
		{
			if (outlineSize > 0)
			{
				// Clamped so the outline depth of layerDepth + .01 stays within SpriteBatch's 0..1
				// range.
				if (layerDepth > .99) { layerDepth = .99F; }

				// Covers a (2n+1)² grid including the centre: outlineSize 1 draws 9 outline
				// copies, and 2 draws 25.
				for (float x = -outlineSize; x <= outlineSize; x++)
				{
					for (float y = -outlineSize; y <= outlineSize; y++)
					{
						sb.DrawString(font, text, new Vector2(position.X + x, position.Y + y), outlineColor, layerDepth + .01F);
					}
				}
			}

			sb.DrawString(font, text, position, color, layerDepth);
		}

		public static void DrawOutlineString(this SpriteBatch sb, SpriteFont font, string text, Vector2 position, TextAnchor alignment, Color color, Color outlineColor, int outlineSize = 1, float layerDepth = 0F)
		{
			// Alignment is applied once, before the outline offsets, so the outline and main text
			// share the adjusted origin.
			AdjustPositionBasedOnAlignment(font, text, alignment, ref position);

			if (outlineSize > 0)
			{
				if (layerDepth > .99) { layerDepth = .99F; }

				for (float x = -outlineSize; x <= outlineSize; x++)
				{
					for (float y = -outlineSize; y <= outlineSize; y++)
					{
						sb.DrawString(font, text, new Vector2(position.X + x, position.Y + y), outlineColor, layerDepth + .01F);
					}
				}
			}

			sb.DrawString(font, text, position, color, layerDepth);
		}

		public static void DrawSprite(this SpriteBatch sb, Sprite sprite, int index, int x, int y, float scale, SpriteEffects effects, Color color)
		{
			if (sprite != null)
			{
				// Offsets and size are scaled, then rounded to whole pixels. OffsetX -3 at scale
				// 1.5 gives -4.5, which Math.Round's to-even rule turns into -4; width 10 becomes
				// 15.
				x += (int)Math.Round(sprite.OffsetX * scale);
				y += (int)Math.Round(sprite.OffsetY * scale);
				var width = (int)Math.Round(sprite.Width * scale);
				var height = (int)Math.Round(sprite.Height * scale);

				sb.DrawSprite(sprite, index, new Rectangle(x, y, width, height), effects, color);
			}
		}

		public static void DrawSprite(this SpriteBatch sb, Sprite sprite, int index, int x, int y, Color color)
		{
			sb.DrawSprite(sprite, index, x, y, 1F, SpriteEffects.None, color);
		}

		static void DrawSprite(this SpriteBatch sb, Sprite sprite, int index, Rectangle destRect, SpriteEffects effects, Color color)
		{
			// A null sprite or a missing frame draws nothing.
			var tex = sprite?.GetFrame(index);

			if (tex != null)
			{
				sb.Draw(tex, destRect, null, color, 0F, Vector2.Zero, effects, 0F);
			}
		}

		/// <summary>
		/// Uses the same placement as DrawSprite so particles appear where the sprite would be
		/// drawn. As an iterator it does no work until enumerated.
		/// </summary>
		public static IEnumerable<Particle> GetParticles(int particleCount, Sprite sprite, int index, int x, int y, float scale, SpriteEffects effects, params Color[] tintColors)
		{
			if (sprite != null)
			{
				x += (int)Math.Round(sprite.OffsetX * scale);
				y += (int)Math.Round(sprite.OffsetY * scale);
				var width = (int)Math.Round(sprite.Width * scale);
				var height = (int)Math.Round(sprite.Height * scale);

				foreach (var p in GetParticles(particleCount, sprite, index, new Rectangle(x, y, width, height), effects, tintColors))
				{
					yield return p;
				}
			}
		}

		public static IEnumerable<Particle> GetParticles(int particleCount, Sprite sprite, int index, int x, int y, params Color[] tintColors)
		{
			return SpriteBatchExt.GetParticles(particleCount, sprite, index, x, y, 1F, SpriteEffects.None, tintColors);
		}

		static IEnumerable<Particle> GetParticles(int particleCount, Sprite sprite, int index, Rectangle destRect, SpriteEffects effects, params Color[] tintColors)
		{
			// Without tint colors, white is used.
			if (tintColors == null || !tintColors.Any()) { tintColors = new[] { Color.White }; }

			var tex = sprite?.GetFrame(index);

			if (tex != null)
			{
				// The whole frame is copied to the CPU on every call.
				var data = new Color[tex.Width * tex.Height];
				tex.GetData(data);

				// At least one texel must have alpha above 16, otherwise the rejection loop below
				// could never find a pixel.
				if (data.Where(c => c.A > 16).Any()) //only try to create particles from non-empty textures
				{
					// Select is lazy, so each enumeration of the result runs the random sampling
					// again and yields different particles.
					return Enumerable.Range(0, particleCount).Select(pIdx =>
					{
						int qx;
						int qy;
						Color baseColor;

						// Rejection sampling: pick a random destination pixel, map it to a texel,
						// and retry until that texel has alpha above 16 and its tinted color still
						// has alpha above 0.
						while (true)
						{
							qx = Utils.Rnd.Next(0, destRect.Width);
							qy = Utils.Rnd.Next(0, destRect.Height);

							var percentY = Utils.GetPercent(0F, destRect.Height, qy);
							var row = (int)Math.Floor(Utils.Lerp(0F, tex.Height, percentY));
							// Row and column are clamped so the index into data stays inside the
							// texture even when the mapped position reaches its far edge.
							if (row >= tex.Height) { row = tex.Height - 1; }
							var rowOffset = row * tex.Width;

							var percentX = Utils.GetPercent(0F, destRect.Width, qx);
							var column = (int)Math.Floor(Utils.Lerp(0F, tex.Width, percentX));
							if (column >= tex.Width) { column = tex.Width - 1; }

							baseColor = data[rowOffset + column];

							if (baseColor.A > 16)
							{
								baseColor = Utils.Tint(baseColor, Utils.Rnd.Next(tintColors));

								if (baseColor.A > 0) { break; }
							}
						}

						var px = qx + destRect.Left;
						var py = qy + destRect.Top;

						// Flipping mirrors the position inside destRect. With Left 100, width 50
						// and qx 10, px is 110 unflipped and 140 flipped.
						if ((effects & SpriteEffects.FlipHorizontally) == SpriteEffects.FlipHorizontally) { px = destRect.Right - qx; }
						if ((effects & SpriteEffects.FlipVertically) == SpriteEffects.FlipVertically) { py = destRect.Bottom - qy; }

						return new Particle()
						{
							BaseColor = baseColor,
							Size = Utils.Rnd.NextDouble(2, 5),
							Location = new Vector2(px, py),
							Velocity = Utils.NextVector2(Utils.Rnd, -10F, 10F, -10F, 0F),
							TTL = Utils.Rnd.Next(15, 150)
						};
					});
				}
			}

			// This empty result is used when there is no frame or every texel has alpha of 16 or
			// less.
			return new Particle[0];
		}
	}
}
