/*
 * Data-only structs: one describes how to draw a sprite frame, the other holds movement and action
 * input for a frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FantasyLand.Things
{
	public struct Drawable
	{
		public FantasyLand.BoilerPlate.Sprite Sprite;
		public int FrameIdx;
		public Layer DrawLayer;
		public Vector2 Offset;
	}

	public struct VirtualInput
	{
		public Vector2 MovementStick;
		public bool Jumping;
		public bool Punching;
	}
}
