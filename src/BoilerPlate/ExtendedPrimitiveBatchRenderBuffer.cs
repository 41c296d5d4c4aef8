/*
 * Stores colored 2D vertices that carry extra per-vertex float data, such as pivots, angles or
 * texture coordinates, and draws them the same way as the basic buffer. The technique is chosen by
 * enum index, and there is one user-primitive draw per pass. The Add overloads convert positions
 * and data to floats before appending.
 */
namespace FantasyLand.BoilerPlate
{
	using System;
	using System.Linq;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;

	internal class ExtendedPrimitiveBatchRenderBuffer : PrimitiveBatchRenderBuffer<ExtendedVertColor2D>
	{
		public ExtendedPrimitiveBatchRenderBuffer(PrimitiveType primitiveType, EffectTechnique effectTechnique, int maxLength = PrimitiveBatchRenderBufferList.BufferSize)
			: base(primitiveType, effectTechnique, maxLength)
		{
		}

		public void Add(Vector2 position, Color c, params float[] texCoord)
		{
			this.Add(new ExtendedVertColor2D(position, c, texCoord));
		}

		public void Add(float x, float y, Color c, params float[] texCoord)
		{
			this.Add(new Vector2(x, y), c, texCoord);
		}

		public void Add(double x, double y, Color c, params float[] texCoord)
		{
			this.Add((float)x, (float)y, c, texCoord);
		}

		public void Add(double x, double y, Color c, params double[] texCoord)
		{
			// A null data array stays null; otherwise each double is narrowed to float, so { 1.5,
			// 2.0 } becomes { 1.5f, 2f }.
			this.Add(x, y, c, texCoord == null ? null : texCoord.Select(i => (float)i).ToArray());
		}

		public override void DrawPrimitives(GraphicsDevice device, Effect effect)
		{
			var ec = this.ElementCount;

			if (ec > 0)
			{
				effect.CurrentTechnique = effect.Techniques[(int)this.EffectTechnique];

				foreach (var pass in effect.CurrentTechnique.Passes)
				{
					pass.Apply();
					device.DrawUserPrimitives(this.PrimitiveType, this.Buffer, 0, ec);
				}
			}
		}
	}
}
