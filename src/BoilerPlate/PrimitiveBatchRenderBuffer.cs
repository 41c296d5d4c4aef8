/*
 * A fixed-capacity vertex array with a write cursor, tagged with the primitive type and effect
 * technique it will be drawn with. Vertices are appended by Add; the indexer exposes only slots
 * already written. ElementCount turns the vertex count into the primitive count that the derived
 * classes pass to the draw call.
 */
namespace FantasyLand.BoilerPlate
{
	using System;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;

	internal abstract class PrimitiveBatchRenderBuffer<T> : IVertexBuffer
		where T : IVertexType
	{
		private int BufferIndex;

		public abstract void DrawPrimitives(GraphicsDevice device, Effect effect);

		public int Count { get { return this.BufferIndex; } }

		public int Size { get { return this.Buffer.Length; } }

		public EffectTechnique EffectTechnique { get; private set; }

		public PrimitiveType PrimitiveType { get; private set; }

		public T this[int index]
		{
			get
			{
				if (index < 0 || index >= this.Count) { throw new IndexOutOfRangeException("index"); }

				return this.Buffer[index];
			}
			set
			{
				if (index < 0 || index >= this.Count) { throw new IndexOutOfRangeException("index"); }

				this.Buffer[index] = value;
			}
		}

		public T[] Buffer { get; private set; }

		/// <summary>
		/// Trailing vertices that do not complete a primitive are ignored: 7 vertices in a
		/// TriangleList give 2 triangles. Empty strips give -1 or -2, which the derived draws skip
		/// through their ec &gt; 0 check.
		/// </summary>
		public int ElementCount 
		{ 
			get 
			{ 
				switch (this.PrimitiveType) 
				{ 
					case PrimitiveType.LineList: return this.BufferIndex / 2; 
					case PrimitiveType.TriangleList: return this.BufferIndex / 3; 
					case PrimitiveType.LineStrip: return this.BufferIndex - 1; 
					case PrimitiveType.TriangleStrip: return this.BufferIndex - 2; 
					default: return 0; 
				} 
			} 
		}

		public PrimitiveBatchRenderBuffer(PrimitiveType primitiveType, EffectTechnique effectTechnique, int maxLength = PrimitiveBatchRenderBufferList.BufferSize)
		{
			// Capacity is fixed here and never grows.
			if (maxLength < 1) { throw new ArgumentOutOfRangeException("maxLength"); }

			this.PrimitiveType = primitiveType;
			this.Buffer = new T[maxLength];
			this.EffectTechnique = effectTechnique;
		}

		public void Add(T element)
		{
			// There is no capacity check; writing past the array throws, so callers reserve room
			// first through the buffer list's Ensure methods.
			this.Buffer[this.BufferIndex++] = element;
		}
	}
}
