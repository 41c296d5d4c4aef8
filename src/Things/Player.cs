/*
 * Handles the player-controlled character. Each frame it reads the gamepad and keyboard into a
 * VirtualInput, builds a body sprite and an arm sprite, and passes movement and physics to the
 * shared Thing.Update. Update runs in a fixed order: door transitions, a punch state machine that
 * adds an attack rectangle to the level's damage zones, then base.Update, then a record of the
 * last location where the player stood with ground under all three lower corners. FellIntoLava
 * uses that record to respawn the player while more than one health remains. dontMove and
 * doorCounter are frame countdowns shared by the input, door and lava code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using FantasyLand.BoilerPlate;
using Microsoft.Xna.Framework.Graphics;

namespace FantasyLand.Things
{
    public class Player : Thing
    {
        /// <summary>
        /// Backing field for CanDoubleJump. It is public and false unless set from outside, and
        /// while it is false Thing.Update never enters its double-jump branch.
        /// </summary>
        public bool __canDoubleJump;

        public override float Scale
        {
            get { return 0.45f; }
        }

        public override double AnimationSpeed
        {
            get { return 0.6; }
        }

        public override int BaseAnimationFrameCount
        {
            get { return 30; }
        }

        public override double MaxHealth
        {
            get { return 3; }
        }

        /// <summary>
        /// Thing.Draw tints while ImmuneCounter is at least this value. With the inherited 70-frame
        /// MaxImmunity, the tint pulses for counts 70 down to 10 and stops for the last 10 frames
        /// of immunity.
        /// </summary>
        public override int StopBlinkingAtImmunity
        {
            get
            {
                return 10;
            }
        }

        public override float HorizFriction
        {
            get { return 0.66f; }
        }

        public override float WalkSpeed
        {
            get { return 2.7f; }
        }

        /// <summary>
        /// Thing.Update counts jumpCounter from 1 to 15 while jump is held. Each held frame adds
        /// thrust that moves from InitialJumpSpeed toward FinalJumpSpeed.
        /// </summary>
        public override double MaxJumpLength
        {
            get { return 15; }
        }

        /// <summary>
        /// Negative because screen Y grows downward. Thing.Update sets Velocity.Y to this on the
        /// frame a jump starts.
        /// </summary>
        public override double InitialJumpSpeed
        {
            get
            {
                return -5;
            }
        }
        
        public override double FinalJumpSpeed
        {
            get
            {
                return -2.5;
            }
        }

        public override bool CanDoubleJump
        {
            get
            {
                return __canDoubleJump;
            }
        }

        /// <summary>
        /// During a punch (punchCounter 1 to 17) the stabbing sheet is used, with the counter
        /// itself as the frame. Otherwise the walking or standing arm frame follows the body's
        /// BaseAnimationIndex. A counter of -1 therefore shows the normal arm. The arm draws on
        /// Foreground3, so it sits in front of the body on Level.
        /// </summary>
        private Drawable CurrentArmSprite
        {
            get
            {
                if (punchCounter > 0)
                {
                    return new Drawable
                    {
                        Sprite = SpriteCache.Instance["MikeR-Arm-Stabbing"],
                        FrameIdx = punchCounter,
                        DrawLayer = Layer.Foreground3
                    };
                }

                int frame = (int)Math.Round(BaseAnimationIndex);
                if (!isStill)
                {
                    return new Drawable
                    {
                        Sprite = SpriteCache.Instance["MikeR-Arm-Walking"],
                        FrameIdx = frame,
                        DrawLayer = Layer.Foreground3
                    };
                }
                else
                {
                    return new Drawable
                    {
                        Sprite = SpriteCache.Instance["MikeR-Arm-Standing"],
                        FrameIdx = frame,
                        DrawLayer = Layer.Foreground3
                    };
                }
            }
        }

        /// <summary>
        /// Always yields exactly two drawables, body first and arm second. GetHitBoxAt and
        /// GetAttackBox take their offsets from the first one, so the body must stay first. A
        /// nonzero Velocity.Y is treated as airborne: frame 3 is shown while rising (negative Y)
        /// and frame 7 while falling.
        /// </summary>
        public override IEnumerable<Drawable> CurrentSprites
        {
            get
            {
                int frame = (int)Math.Round(BaseAnimationIndex);
                if (Velocity.Y != 0)
                {
                    yield return new Drawable
                    {
                        Sprite = SpriteCache.Instance["MikeR-Body-Walking"],
                        FrameIdx = Velocity.Y < 0 ? 3 : 7,
                        DrawLayer = Layer.Level
                    };
                }
                else if (!isStill)
                {
                    yield return new Drawable
                    {
                        Sprite = SpriteCache.Instance["MikeR-Body-Walking"],
                        FrameIdx = frame,
                        DrawLayer = Layer.Level
                    };
                }
                else
                {
                    yield return new Drawable
                    {
                        Sprite = SpriteCache.Instance["MikeR-Body-Standing"],
                        FrameIdx = frame,
                        DrawLayer = Layer.Level
                    };
                }
                yield return CurrentArmSprite;
            }
        }

        /// <summary>
        /// Returns a neutral input while health is zero or dontMove is counting down, which freezes
        /// the player after a door or lava respawn. Pad stick Y is negated so up becomes negative,
        /// matching screen coordinates. Arrow keys then override each axis to a full ±1. Because
        /// Down is checked after Up, holding both gives 1. Jump and punch are true if either the
        /// pad button or any mapped key is down.
        /// </summary>
        public override VirtualInput GetInput(Level level)
        {
            VirtualInput result = new VirtualInput();
            if (Health > 0 && dontMove <= 0)
            {
                GamePadState padState = GamePad.GetState(PlayerIndex.One);

                result.MovementStick = padState.ThumbSticks.Left;
                result.MovementStick.Y *= -1;
                result.Jumping = padState.Buttons.A == ButtonState.Pressed;
                result.Punching = padState.Buttons.X == ButtonState.Pressed;

                if (InputHandler.IsKeyDown(Keys.Up)) result.MovementStick.Y = -1;
                if (InputHandler.IsKeyDown(Keys.Down)) result.MovementStick.Y = 1;
                if (InputHandler.IsKeyDown(Keys.Left)) result.MovementStick.X = -1;
                if (InputHandler.IsKeyDown(Keys.Right)) result.MovementStick.X = 1;
                if (InputHandler.IsKeyDown(Keys.Space)) result.Jumping = true;
                if (InputHandler.IsKeyDown(Keys.Z)) result.Jumping = true;
                if (InputHandler.IsKeyDown(Keys.X)) result.Punching = true;
            }
            return result;
        }

        /// <summary>
        /// Set to 600 by FellIntoLava. It is not read within this file.
        /// </summary>
        public int PanCameraCount = 0;

        /// <summary>
        /// The hit box is the fixed sprite-pixel rectangle (118,40) to (247,402), scaled by 0.45
        /// and shifted by the body sprite's offset. Example at loc (0,0) with zero offset: x1 =
        /// round(53.1) = 53, y1 = 18, x2 = round(111.15) = 111, y2 = round(180.9) = 181. That gives
        /// Rectangle(53, 18, 59, 164), because the +1 makes both edges inclusive.
        /// </summary>
        public override Rectangle GetHitBoxAt(Vector2 _loc)
        {
            float scale = Scale;
            Sprite firstSprite = CurrentSprites.First().Sprite;
            double offsetX = firstSprite.OffsetX * scale;
            double offsetY = firstSprite.OffsetY * scale;

            int baseX1 = 118;
            int baseY1 = 40;
            int baseX2 = 247;
            int baseY2 = 402;
            int screenX1 = (int)Math.Round(_loc.X + offsetX + baseX1 * scale);
            int screenY1 = (int)Math.Round(_loc.Y + offsetY + baseY1 * scale);
            int screenX2 = (int)Math.Round(_loc.X + offsetX + baseX2 * scale);
            int screenY2 = (int)Math.Round(_loc.Y + offsetY + baseY2 * scale);

            return new Rectangle(screenX1, screenY1, screenX2 - screenX1 + 1, screenY2 - screenY1 + 1);
        }

        /// <summary>
        /// Punch state: 0 is idle, 1 to 17 is an active punch, and -1 waits for the punch button to
        /// be released before another punch can start.
        /// </summary>
        public int punchCounter = 0;
        const int MaxPunchCounter = 18;

        /// <summary>
        /// Starts from the sprite-pixel rectangle (247,225) to (430,310), scaled and offset like
        /// the hit box. When facing left, the rectangle is shifted left by 312 × 0.45. Its reach
        /// along the facing side then grows and shrinks in a triangle over the punch: extension = 9
        /// − |counter − 9|, so counters 1, 9 and 17 give 1/9, full and 1/9 of the width.
        /// </summary>
        public Rectangle GetAttackBox()
        {
            // Covers both idle (0) and the -1 wait for button release.
            if (punchCounter <= 0) return Rectangle.Empty;

            float scale = Scale;
            Sprite firstSprite = CurrentSprites.First().Sprite;
            double offsetX = firstSprite.OffsetX * scale;
            double offsetY = firstSprite.OffsetY * scale;

            int baseX1 = 247;
            int baseY1 = 225;
            int baseX2 = 430;
            int baseY2 = 310;
            int screenX1 = (int)Math.Round(Location.X + offsetX + baseX1 * scale);
            int screenY1 = (int)Math.Round(Location.Y + offsetY + baseY1 * scale);
            int screenX2 = (int)Math.Round(Location.X + offsetX + baseX2 * scale);
            int screenY2 = (int)Math.Round(Location.Y + offsetY + baseY2 * scale);

            Rectangle box = new Rectangle(screenX1, screenY1, screenX2 - screenX1 + 1, screenY2 - screenY1 + 1);

            if (FacingDirection == Direction.Left)
            {
                // The box is moved rather than mirrored, so its width stays the same. screenX1 and
                // screenX2 are refreshed from the moved box because the code below builds the
                // result from them.
                box = box.Move(new Vector2(-312 * scale, 0));
                screenX1 = box.Left;
                screenX2 = box.Right;
            }

            float extension = 9 - Math.Abs(punchCounter - 9);
            // punchCounter is 1 to 17 here, so extension is already within 1 to 9; the clamps only
            // bound it.
            if (extension < 0) extension = 0;
            if (extension > 9) extension = 9;

            // The facing-left branch keeps the right edge fixed and extends leftward. Example: for
            // a box 84 pixels wide at counter 3, extension 3 gives round(3/9 × 84) = 28 pixels.
            int extensionDist = (int)Math.Round(extension / 9f * box.Width);
            if (FacingDirection == Direction.Left)
                screenX1 = screenX2 - extensionDist;
            else
                screenX2 = screenX1 + extensionDist;

            return new Rectangle(screenX1, screenY1, screenX2 - screenX1 + 1, screenY2 - screenY1 + 1);
        }

        /// <summary>
        /// With more than 1 health, lava costs one point through TakeDamage, which deals nothing
        /// while the player is immune. The player is then put back at lastGoodLocation with zero
        /// velocity, input is frozen for 15 frames, and a splash is shown. At 1 health or less, the
        /// base version runs and kills the player. The camera pan count is set in both cases.
        /// </summary>
        public override void FellIntoLava(Level level, Rectangle lavaRect)
        {
            if (Health <= 1)
                base.FellIntoLava(level, lavaRect);
            else
            {
                TakeDamage(new DamageZone(null, lavaRect, 1, 1), 1);
                Location = lastGoodLocation;
                Velocity = Vector2.Zero;
                dontMove = 15;
                DoLavaSplash(level, lavaRect);
            }
            PanCameraCount = 600;
        }

        /// <summary>
        /// Frames left during which GetInput returns a neutral input.
        /// </summary>
        int dontMove = 0;

        /// <summary>
        /// Cooldown before a door can be used. It starts at 30, so a door cannot fire in the first
        /// 30 frames after the player is created.
        /// </summary>
        public int doorCounter = 30;

        /// <summary>
        /// Order matters here. Doors and punches read this frame's input first. The attack zone is
        /// then added, and base.Update moves the player. UpdateBumpers runs again after that, so
        /// the ground check for lastGoodLocation sees the position after the move rather than the
        /// bumpers from before it.
        /// </summary>
        public override void Update(Level level)
        {
            if (IsAlive)
            {
                VirtualInput input = GetInput(level);

                if (dontMove > 0) dontMove--;

                if (doorCounter > 0) doorCounter--;
                // A door fires only when standing on ground and the stick crosses −0.8 upward this
                // frame while it was under 0.8 in size last frame, so holding up does not
                // retrigger. ImmediateBump.Any() guards the indexer, since the dictionary is empty
                // before the first UpdateBumpers call and a missing key would throw.
                if (doorCounter <= 0 && ImmediateBump.Any() && ImmediateBump[Direction.Down] && input.MovementStick.Y < -0.8f && Math.Abs(prevInput.MovementStick.Y) < 0.8f)
                {
                    // Uses the first door whose rectangle overlaps the current hit box.
                    LevelCommand targetDoor = level.Doors.Where(d => d.Location.CollidesWith(CurrentHitBox)).FirstOrDefault();
                    if (targetDoor != null)
                    {
                        // A missing door key, a failed int.Parse, a failed level load, or zero or
                        // several matching doors in Single is caught here. The error text goes to
                        // Globals.DebugText, and no Globals level state is set.
                        try
                        {
                            string linkDoor = targetDoor["LinkDoor"];
                            OverworldPosition link = new OverworldPosition
                            {
                                Name = targetDoor["LinkMap"],
                                X = int.Parse(targetDoor["LinkX"]),
                                Y = int.Parse(targetDoor["LinkY"])
                            };
                            // The file name is the string form of link plus ".tmx".
                            Level newLevel = Level.LoadLevel(link + ".tmx");
                            LevelCommand otherDoor = newLevel.Doors.Where(d => d.Name == linkDoor).Single();
                            // Places the player at the horizontal centre of the target door's top
                            // edge, using integer division.
                            link.PlayerPosition = new Vector2((otherDoor.Location.Left + otherDoor.Location.Right) / 2, otherDoor.Location.Top);
                            // The level change is handed over through Globals rather than done in
                            // place. dontMove and doorCounter are reset so the player neither
                            // moves nor re-enters a door right away.
                            Globals.NextLevel = newLevel;
                            Globals.NextOverworldPosition = link;
                            dontMove = 10;
                            doorCounter = 30;
                        }
                        catch(Exception e)
                        {
                            Globals.DebugText = e.ToString();
                        }
                    }
                }

                //======= Punching!
                if (punchCounter < 0)
                {
                    // A held button cannot chain punches: the state stays at -1 until the button
                    // is released.
                    if (!input.Punching)
                        punchCounter = 0;
                }
                else if (punchCounter == 0)
                {
                    if (input.Punching)
                        punchCounter++;
                }
                else
                {
                    // The counter reaches 17 as its last active value. At 18 it becomes -1, so a
                    // punch is active for 17 frames, counting the press frame that set it to 1.
                    punchCounter++;
                    if (punchCounter >= MaxPunchCounter)
                        punchCounter = -1;
                }

                Rectangle attackBox = GetAttackBox();
                if (attackBox != Rectangle.Empty)
                {
                    // A zone owned by this player is added on each active punch frame.
                    level.DamageZones.Add(new DamageZone(this, attackBox, 2, 3));
                }

                base.Update(level);
                UpdateBumpers(level);
                // lastGoodLocation is recorded only when SW, Down and SE all touch ground. This
                // keeps lava respawns off ledge edges where only part of the hit box is supported.
                if (ImmediateBump[Direction.SW] && ImmediateBump[Direction.Down] && ImmediateBump[Direction.SE])
                {
                    lastGoodLocation = Location;
                    lastGoodVelocity = Velocity;
                }
            }
        }

        Vector2 lastGoodLocation, lastGoodVelocity;
    }
}
