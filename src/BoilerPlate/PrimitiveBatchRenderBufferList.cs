namespace FantasyLand.BoilerPlate
{
	using Microsoft.Xna.Framework.Graphics;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	internal class PrimitiveBatchRenderBufferList : List<IVertexBuffer>
	{
		internal const int BufferSize = 8192;

		/// <summary>
		/// Strip buffers are never reused, because appending to a strip would join separate shapes.
		/// Those are sized exactly to elementCount; list types get at least a full BufferSize buffer.
		/// </summary>
		public T EnsureList<T>(PrimitiveType primitiveType, EffectTechnique effectTechnique, int elementCount) 
			where T : class, IVertexBuffer
		{
			var buffer = default(T);

			if (primitiveType != PrimitiveType.LineStrip && primitiveType != PrimitiveType.TriangleStrip)
			{
				buffer = this.LastOrDefault() as T;

				// Needs strictly more free space than requested, so one slot in a buffer always
				// stays unused.
				if (buffer != null && buffer.PrimitiveType == primitiveType && buffer.EffectTechnique == effectTechnique && buffer.Size - buffer.Count > elementCount)
				{
					return buffer; //the current buffer can fit more stuff...
				}

				// New list buffers use the fixed size, or more for a single larger request.
				elementCount = Math.Max(elementCount, BufferSize);
			}

			// Only the two known buffer types can be created; any other T throws here.
			if (typeof(T) == typeof(BasicPrimitiveBatchRenderBuffer))
			{
				buffer = new BasicPrimitiveBatchRenderBuffer(primitiveType, effectTechnique, elementCount) as T;
			}
			else if (typeof(T) == typeof(ExtendedPrimitiveBatchRenderBuffer))
			{
				buffer = new ExtendedPrimitiveBatchRenderBuffer(primitiveType, effectTechnique, elementCount) as T;
			}
			else
			{
				throw new InvalidOperationException("Unsupported IVertexBuffer Implementation!");
			}

			this.Add(buffer);

			return buffer;
		}

		public BasicPrimitiveBatchRenderBuffer EnsureBasicList(PrimitiveType primitiveType, EffectTechnique effectTechnique, int elementCount)
		{
			return this.EnsureList<BasicPrimitiveBatchRenderBuffer>(primitiveType, effectTechnique, elementCount);
		}

		public ExtendedPrimitiveBatchRenderBuffer EnsureExtendedList(PrimitiveType primitiveType, EffectTechnique effectTechnique, int elementCount)
		{
			return this.EnsureList<ExtendedPrimitiveBatchRenderBuffer>(primitiveType, effectTechnique, elementCount);
		}
	}
}
