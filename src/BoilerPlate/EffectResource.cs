/*
 * Declares the shader techniques and the vertex-buffer contract, where each buffer reports its
 * counts, chosen technique and primitive type, then draws itself with a given device and effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FantasyLand.BoilerPlate
{
	internal enum EffectTechnique
	{
		Basic,
		FillCircle,
		DrawCircle,
		DrawLine,
		RotatedByAngle,
		RotatedByArcTangent,
		ThickLine,
	}

	internal interface IVertexBuffer
	{
		int Count { get; }

		int Size { get; }

		EffectTechnique EffectTechnique { get; }

		PrimitiveType PrimitiveType { get; }

		void DrawPrimitives(GraphicsDevice device, Effect effect);
	}
}
