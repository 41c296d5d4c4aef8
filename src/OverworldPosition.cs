/*
 * Names one cell of the overworld grid and the player's spot in it. ToString gives the level file
 * stem "Name-XxY", and Clone lets a neighbour be worked out without changing the current cell.
 */
namespace FantasyLand
{
    using Microsoft.Xna.Framework;

    public class OverworldPosition
    {
        public string Name;

        public int X;

        public int Y;

        public Vector2 PlayerPosition;

        public override string ToString()
        {
            return $"{this.Name}-{this.X}x{this.Y}";
        }

        public OverworldPosition Clone()
        {
            return new OverworldPosition
            {
                Name = this.Name,
                X = this.X,
                Y = this.Y,
                PlayerPosition = this.PlayerPosition,
            };
        }
    }
}
