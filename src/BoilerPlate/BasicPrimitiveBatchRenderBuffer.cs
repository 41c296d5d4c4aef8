/*
 * Stores colored 2D vertices and draws them through an effect. Each Add overload narrows doubles
 * to floats, wraps the position into a BasicVertColor2D and appends it. DrawPrimitives picks the
 * technique from the buffer's EffectTechnique and issues one user-primitive draw per pass over the
 * filled vertices.
 */
namespace FantasyLand.BoilerPlate
{
	using System;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;

	internal class BasicPrimitiveBatchRenderBuffer : PrimitiveBatchRenderBuffer<BasicVertColor2D>
	{
		public BasicPrimitiveBatchRenderBuffer(PrimitiveType primitiveType, EffectTechnique effectTechnique, int maxLength = PrimitiveBatchRenderBufferList.BufferSize)
			: base(primitiveType, effectTechnique, maxLength)
		{
		}

		public void Add(Vector2 position, Color c)
		{
			this.Add(new BasicVertColor2D(position, c));
		}

		public void Add(float x, float y, Color c)
		{
			this.Add(new Vector2(x, y), c);
		}

		public void Add(double x, double y, Color c)
		{
			this.Add((float)x, (float)y, c);
		}

		public override void DrawPrimitives(GraphicsDevice device, Effect effect)
		{
			var ec = this.ElementCount;

			if (ec > 0)
			{
				// The enum value is used directly as the technique index, so the enum's order must
				// match the order of techniques in the effect.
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
