/*
 * Queues 2D shapes as triangles between Begin and End, then draws them with one loaded effect.
 * Begin clears the queued buffers and sets camera parameters on the effect. Each Draw and Fill
 * call appends vertices through the buffer list, which reuses the last buffer when the primitive
 * type and technique match and room remains. End draws every buffer in insertion order with alpha
 * blending and no culling, then puts the device states back. ReloadContent (re)creates the effect
 * and a 128x128 noise texture, and Update refills that texture with random bytes.
 */
namespace FantasyLand.BoilerPlate
{
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Graphics;
	using System;
	using System.Linq;

	public class PrimitiveBatch : IDisposable
	{
		private PrimitiveBatchRenderBufferList BufferList = new PrimitiveBatchRenderBufferList();

		/// <summary>
		/// 128 * 128 * 4 bytes, which is exactly one 4-byte Color per pixel of the 128x128 noise
		/// texture.
		/// </summary>
		private byte[] RandomData = new byte[128 * 128 * sizeof(float)];

		private Texture2D Noise;

		public GraphicsDevice Device { get; private set; }

		public Effect Effect { get; private set; }

		public PrimitiveBatch(GraphicsDevice device, ContentManager content)
		{
			this.Device = device;

			this.ReloadContent(content);
		}

		public void ReloadContent(ContentManager content)
		{
			// The old effect and texture are disposed before being replaced, so repeated reloads
			// do not keep the previous ones alive.
			if (this.Effect != null)
			{
				this.Effect.Dispose();
				this.Effect = null;
			}

			if (this.Noise != null)
			{
				this.Noise.Dispose();
				this.Noise = null;
			}

			this.Effect = content.Load<Effect>("PrimitiveEffect");
			this.Noise = new Texture2D(this.Device, 128, 128, false, SurfaceFormat.Color);

			// The texture object is bound once here; Update only changes its contents, so no
			// rebinding is needed afterwards.
			this.Effect.Parameters["Noise"].SetValue(this.Noise);
			this.Update();
		}

		public void Update()
		{
			Utils.Rnd.NextBytes(this.RandomData);

			// Sampler 0 is cleared before SetData because XNA does not allow writing to a texture
			// that is currently set on the device.
			this.Device.Textures[0] = null;

			this.Noise.SetData(this.RandomData);
		}

		public void Begin(Camera camera, bool renderStatic = false)
		{
			// Only Begin empties the queue; End leaves it intact, so calling End twice draws the
			// same shapes twice.
			this.BufferList.Clear();

			this.Effect.Parameters["WorldViewProjection"].SetValue(camera.World[1] * camera.View * camera.Projection);
			this.Effect.Parameters["RenderStatic"].SetValue(renderStatic);
			this.Effect.Parameters["VirtualResolution"].SetValue(new Vector2(camera.VirtualWidth, camera.VirtualHeight));
			this.Effect.Parameters["BackBufferResolution"].SetValue(new Vector2(camera.BackBufferWidth, camera.BackBufferHeight));

			this.Effect.Parameters["ClipBounds"].SetValue(camera.ClipBounds);
		}

		public void DrawPoint(double x, double y, Color color, double thickness = 1.0)
		{
			// Halved so the square extends thickness/2 on each side: a point at (10,10) with
			// thickness 4 fills 8..12 on both axes.
			thickness /= 2.0;
			this.FillRectangle(x - thickness, y - thickness, x + thickness, y + thickness, color);
		}

		public Vector2 GetRotatedCornerPoints(double x, double y, double cos, double sin)
		{
			// Standard 2D rotation of (x, y) by the angle whose cosine and sine are passed in.
			var xp = (float)(x * cos - y * sin);
			var yp = (float)(y * cos + x * sin);

			return new Vector2(xp, yp);
		}

		public void DrawLine(double x1, double y1, double x2, double y2, Color color, double thickness = 1.0)
		{
			// The line is built as a rectangle in a local frame where it runs along +x from p0,
			// then rotated by theta and moved to p0. For (0,0)-(10,0) with thickness 2, the
			// corners are (-1,-1), (11,-1), (11,1) and (-1,1), so each end extends half the
			// thickness past its endpoint.
			var theta = Math.Atan2((y2 - y1), (x2 - x1));
			var cos = Math.Cos(theta);
			var sin = Math.Sin(theta);

			thickness /= 2.0;

			var p0 = new Vector2((float)x1, (float)y1);

			var width = Math.Abs(x2 - x1);
			var height = Math.Abs(y2 - y1);

			var length = Math.Pow(width * width + height * height, .5);

			var p1r = this.GetRotatedCornerPoints(-thickness, -thickness, cos, sin) + p0;
			var p2r = this.GetRotatedCornerPoints(thickness + length, -thickness, cos, sin) + p0;
			var p3r = this.GetRotatedCornerPoints(thickness + length, thickness, cos, sin) + p0;
			var p4r = this.GetRotatedCornerPoints(-thickness, thickness, cos, sin) + p0;

			// Reserves room for six vertices, which make two triangles sharing the diagonal
			// p1r-p3r.
			var bList = this.BufferList.EnsureBasicList(PrimitiveType.TriangleList, EffectTechnique.Basic, 6);

			bList.Add(p1r, color);
			bList.Add(p2r, color);
			bList.Add(p3r, color);

			bList.Add(p1r, color);
			bList.Add(p3r, color);
			bList.Add(p4r, color);
		}

		public void DrawRectangle(double x1, double y1, double x2, double y2, Color color, double thickness = 1.0)
		{
			// Because each edge overshoots its endpoints by half the thickness, the four lines
			// overlap and fill the corners.
			this.DrawLine(x1, y1, x2, y1, color, thickness);
			this.DrawLine(x1, y2, x2, y2, color, thickness);
			this.DrawLine(x1, y1, x1, y2, color, thickness);
			this.DrawLine(x2, y1, x2, y2, color, thickness);
		}

		public void FillRectangleRotated(double x1, double y1, double x2, double y2, Color color, double pivotX, double pivotY, double angle)
		{
			var eList = this.BufferList.EnsureExtendedList(PrimitiveType.TriangleList, EffectTechnique.RotatedByAngle, 6);

			// The corners are stored unrotated; the pivot and angle travel with every vertex as
			// extra data for the RotatedByAngle technique to use.
			eList.Add(x1, y1, color, new[] { pivotX, pivotY, angle });
			eList.Add(x2, y1, color, new[] { pivotX, pivotY, angle });
			eList.Add(x2, y2, color, new[] { pivotX, pivotY, angle });

			eList.Add(x1, y1, color, new[] { pivotX, pivotY, angle });
			eList.Add(x2, y2, color, new[] { pivotX, pivotY, angle });
			eList.Add(x1, y2, color, new[] { pivotX, pivotY, angle });
		}

		public void FillRectangleRotated(double x1, double y1, double x2, double y2, Color color, double pivotX, double pivotY, double directionX, double directionY)
		{
			// Same layout as the angle overload, but it carries a direction vector for the
			// RotatedByArcTangent technique.
			var eList = this.BufferList.EnsureExtendedList(PrimitiveType.TriangleList, EffectTechnique.RotatedByArcTangent, 6);

			eList.Add(x1, y1, color, new[] { pivotX, pivotY, directionX, directionY });
			eList.Add(x2, y1, color, new[] { pivotX, pivotY, directionX, directionY });
			eList.Add(x2, y2, color, new[] { pivotX, pivotY, directionX, directionY });

			eList.Add(x1, y1, color, new[] { pivotX, pivotY, directionX, directionY });
			eList.Add(x2, y2, color, new[] { pivotX, pivotY, directionX, directionY });
			eList.Add(x1, y2, color, new[] { pivotX, pivotY, directionX, directionY });
		}

		public void FillRectangle(double x1, double y1, double x2, double y2, Color color)
		{
			var bList = this.BufferList.EnsureBasicList(PrimitiveType.TriangleList, EffectTechnique.Basic, 6);

			// The two triangles share the x1,y1 to x2,y2 diagonal; either winding order renders
			// because End disables culling.
			bList.Add(x1, y1, color);
			bList.Add(x2, y1, color);
			bList.Add(x2, y2, color);

			bList.Add(x1, y1, color);
			bList.Add(x2, y2, color);
			bList.Add(x1, y2, color);
		}

		public void DrawTriangle(double x1, double y1, double x2, double y2, double x3, double y3, Color color, double thickness = 1.0)
		{
			this.DrawLine(x1, y1, x2, y2, color, thickness);
			this.DrawLine(x2, y2, x3, y3, color, thickness);
			this.DrawLine(x3, y3, x1, y1, color, thickness);
		}

		public void FillTriangle(double x1, double y1, double x2, double y2, double x3, double y3, Color color)
		{
			var bList = this.BufferList.EnsureBasicList(PrimitiveType.TriangleList, EffectTechnique.Basic, 3);

			bList.Add(x1, y1, color);
			bList.Add(x2, y2, color);
			bList.Add(x3, y3, color);
		}

		public void DrawEllipse(double x, double y, double xr, double yr, Color color, double thickness = 1.0)
		{
			// Segment count is (xr + yr) / 4 with a minimum of 12, turned into a step in degrees.
			// With r = 100 that gives 50 segments of 7.2°; with r = 10 the minimum applies, giving
			// 30° steps.
			var segmentLength = (xr + yr) / 4.0;
			segmentLength = 360.0 / Math.Max(12, segmentLength);

			var prevX = 0.0;
			var prevY = 0.0;

			for (var angle = 0.0; angle <= 360; angle += segmentLength)
			{
				var xPos = x + Math.Cos(angle * Utils.DegreesToRadians) * xr;
				var yPos = y + Math.Sin(angle * Utils.DegreesToRadians) * yr;

				// The first sample only seeds the previous point; each later sample draws a line
				// from it.
				if (angle > 0)
				{
					this.DrawLine(prevX, prevY, xPos, yPos, color, thickness);
				}

				prevX = xPos;
				prevY = yPos;
			}
		}

		public void FillEllipse(double x, double y, double xr, double yr, Color color)
		{
			// A quad whose texture coordinates run from -1 to 1; the FillCircle technique
			// discards pixels outside the unit circle, giving an ellipse of any aspect
			// ratio.
			var bList = this.BufferList.EnsureExtendedList(PrimitiveType.TriangleList, EffectTechnique.FillCircle, 6);

			var p1 = x - xr;
			var p2 = y - yr;
			var p3 = x + xr;
			var p4 = y + yr;

			bList.Add(p1, p2, color, new[] { -1f, -1f });
			bList.Add(p3, p2, color, new[] { 1f, -1f });
			bList.Add(p3, p4, color, new[] { 1f, 1f });

			bList.Add(p1, p2, color, new[] { -1f, -1f });
			bList.Add(p3, p4, color, new[] { 1f, 1f });
			bList.Add(p1, p4, color, new[] { -1f, 1f });
		}

		public void DrawCircle(double x, double y, double r, Color color, double thickness = 1.0)
		{
			this.DrawEllipse(x, y, r, r, color, thickness);
		}

		public void FillCircle(double x, double y, double r, Color color)
		{
			this.FillEllipse(x, y, r, r, color);
		}

		public void End()
		{
			// The previous states are captured so the finally block can restore them even if a
			// draw throws.
			BlendState prevBlendState = null;
			RasterizerState prevRasterizerState = null;
			try
			{
				prevBlendState = this.Device.BlendState;
				this.Device.BlendState = BlendState.AlphaBlend;

				prevRasterizerState = this.Device.RasterizerState;
				this.Device.RasterizerState = RasterizerState.CullNone;

				foreach (var buffer in this.BufferList)
				{
					buffer.DrawPrimitives(this.Device, this.Effect);
				}
			}
			finally
			{
				if (prevBlendState != null)
				{
					this.Device.BlendState = prevBlendState;
				}

				if (prevRasterizerState != null)
				{
					this.Device.RasterizerState = prevRasterizerState;
				}
			}
		}

		/// <summary>
		/// Nulling the field makes a second call do nothing.
		/// </summary>
		public void Dispose()
		{
			this.Noise?.Dispose();
			this.Noise = null;
		}
	}
}
