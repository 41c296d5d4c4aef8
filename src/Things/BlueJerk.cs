using System;
using System.Collections.Generic;
using System.Linq;
using FantasyLand.BoilerPlate;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FantasyLand.Things
{
    /// <summary>
    /// Walking enemy that patrols left and right, pauses and turns at edges or walls, and hurts the
    /// player on contact.
    /// </summary>
    public class BlueJerk : Thing
    {
        private int state;

        public override float Scale 
        {
            get
            {
                return 0.4f;
            }
        }

        public override double AnimationSpeed
        {
            get
            {
                return 0.4;
            }
        }

        public override int BaseAnimationFrameCount
        {
            get
            {
                return 30;
            }
        }

        public override SpriteEffects GetEffects()
        {
            if (this.FacingDirection == Direction.Right)
            {
                return SpriteEffects.FlipHorizontally;
            }
            return SpriteEffects.None;
        }

        public override IEnumerable<Drawable> CurrentSprites
        {
            get
            {
                // Both walking and standing sprites use the same rounded animation frame.
                int frame = (int)Math.Round(this.BaseAnimationIndex);
                if (!this.isStill)
                {
                    yield return new Drawable {
                        Sprite = SpriteCache.Instance["BlueJerk-Walking"],
                        FrameIdx = frame,
                        DrawLayer = Layer.Level
                    };
                }
                else
                {
                    yield return new Drawable
                    {
                        Sprite = SpriteCache.Instance["BlueJerk-Standing"],
                        FrameIdx = frame,
                        DrawLayer = Layer.Level
                    };
                }
            }
        }

        // We are blocked if we're unable to move in the direction we are facing OR if
        // the next tile over would bump us in any direction.
        private bool BlockedRight
        {
            get
            {
                // NextBump holds true while there is floor under the next step. So this reads:
                // blocked if the next step right has no floor, or a wall stands two pixels over.
                return !NextBump[Direction.Right] || ImmediateBump[Direction.Right2];
            }
        }

        private bool BlockedLeft
        {
            get
            {
                return !NextBump[Direction.Left] || ImmediateBump[Direction.Left2];
            }
        }

        public override VirtualInput GetInput(Level level)
        {
            // Returns an empty input when health is 0 or below, so the enemy stands still.
            VirtualInput input = new VirtualInput();

            if (Health > 0)
            {
                // If nothing is under us, then stop the jerk.
                if (!ImmediateBump[Direction.Down])
                {
                    // State 2 means halted until the check on Direction.Down passes again. States 0
                    // and 1 walk right and left. 10 to 79 is a countdown that turns the enemy at
                    // 40 and picks a direction at 80.
                    state = 2;
                }
                // Walking to the right
                if (state <= 0)
                {
                    // Stop if we're blocked

                    if (BlockedRight)
                    {
                        // wait before turning around.
                        state = 10;
                    }
                    else
                    {
                        input.MovementStick.X = 1;
                    }
                }
                else if (state == 1)
                {
                    if (BlockedLeft)
                    {
                        // wait before turning around.
                        state = 10;
                    }
                    else
                    {
                        input.MovementStick.X = -1;
                    }
                }
                else if (state == 2)
                {
                    // Resume walking in the direction we are facing.
                    if (ImmediateBump[Direction.Down])
                    {
                        if (this.FacingDirection == Direction.Left)
                        {
                            state = 1;
                        }
                        else
                        {
                            state = 0;
                        }
                    }
                }
                else
                {
                    // From 10 it takes 30 frames to reach the turn at 40, then 40 more frames
                    // until it starts walking at 80.
                    state++;
                    if (state == 40)
                    {
                        // turn around.
                        FacingDirection = (FacingDirection == Direction.Left) ? Direction.Right : Direction.Left;
                    }
                    else if (state >= 80)
                    {
                        if (BlockedRight)
                        {
                            // After turning, walks left if the right is blocked and right
                            // otherwise, whatever way it now faces.
                            state = 1;
                        }
                        else
                        {
                            state = 0;
                        }
                    }
                }
            }

            return input;
        }

        public override Rectangle GetHitBoxAt(Vector2 _loc)
        {
            float scale = this.Scale;
            var sprite = this.CurrentSprites.First().Sprite;
            var offsetX = sprite.OffsetX * scale;
            var offsetY = sprite.OffsetY * scale;
            // The hit box uses sprite-relative pixel bounds (50,40) to (247,250), scaled by 0.4.
            // That gives a box about 80 by 85 pixels, offset by the sprite origin.
            int left = (int)Math.Round(_loc.X + offsetX + 50*scale);
            int top = (int)Math.Round(_loc.Y + offsetY + 40*scale);
            int right = (int)Math.Round(_loc.X + offsetX + 247*scale);
            int bottom = (int)Math.Round(_loc.Y + offsetY + 250*scale);
            return new Rectangle(left, top, right-left+1, bottom-top+1);
        }

        public override void Update(Level level)
        {
            if (!IsAlive)
            {
                return;
            }
            // Jerky behavior.
            level.DamageZones.Add(new DamageZone(this, this.CurrentHitBox, 2, (dz, thing) =>
            {
                if (thing is Player)
                {
                    return 0.5;
                }

                return 0;
            }));

            base.Update(level);
        }
    }
}
