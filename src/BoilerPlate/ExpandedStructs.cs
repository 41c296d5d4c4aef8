/*
 * Defines two vertex formats for XNA-style 2D drawing: one holds a position and a colour, and the
 * other adds a four-float texture coordinate. Each struct gives the graphics device one shared
 * static VertexDeclaration, and its byte offsets follow the order of the fields.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace FantasyLand.BoilerPlate
{
    public struct BasicVertColor2D : IVertexType
    {
        public Vector2 Position;
        public Color Color;

        public BasicVertColor2D(Vector2 position, Color color)
        {
            Position = position;
            Color = color;
        }

        public VertexDeclaration VertexDeclaration => decl;

        /// <summary>
        /// The offsets follow the field layout: a Vector2 takes 8 bytes and the packed Color takes
        /// 4, so the fields must stay in this order.
        /// </summary>
        private static readonly VertexDeclaration decl = new VertexDeclaration(new[]
        {
            new VertexElement(0, VertexElementFormat.Vector2, VertexElementUsage.Position, 0),
            new VertexElement(8, VertexElementFormat.Color, VertexElementUsage.Color, 0)
        });
    }
    public struct ExtendedVertColor2D : IVertexType
    {
        public Vector2 Position;
        public Color Color;
        public Vector4 TexCoord;

        /// <summary>
        /// Takes zero to four texture values and sets any missing ones to 0, so (0.5f, 1f) gives
        /// (0.5, 1, 0, 0); passing five or more throws.
        /// </summary>
        public ExtendedVertColor2D(Vector2 position, Color color, params float[] texCoord)
        {
            Position = position;
            Color = color;

            if (texCoord == null || texCoord.Length == 0)
                TexCoord = Vector4.Zero;
            else if (texCoord.Length <= 4)
            {
                TexCoord.X = texCoord[0];
                TexCoord.Y = texCoord.Length > 1 ? texCoord[1] : 0;
                TexCoord.Z = texCoord.Length > 2 ? texCoord[2] : 0;
                TexCoord.W = texCoord.Length > 3 ? texCoord[3] : 0;
            }
            else
                throw new ArgumentOutOfRangeException("texCoord must contain between 0 and 4 elements!");
        }

        public VertexDeclaration VertexDeclaration => decl;

        /// <summary>
        /// The Vector4 starts at byte 12, after 8 bytes of position and 4 of colour.
        /// </summary>
        private static readonly VertexDeclaration decl = new VertexDeclaration(new[]
        {
            new VertexElement(0, VertexElementFormat.Vector2, VertexElementUsage.Position, 0),
            new VertexElement(8, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement(12, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 0)
        });
    }
}
