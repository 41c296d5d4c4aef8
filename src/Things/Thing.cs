/*
 * Base class for moving game objects. It holds position, velocity, health, immunity and jump
 * state, and runs platformer physics in Update. Update checks lava and fall-out, refreshes the
 * bumpers, reads GetInput, applies walking, double jump and jump, moves with collision, then
 * applies landing, ceiling, gravity and friction. Subclasses supply the sprites, hit box, scale
 * and animation rates. The hit box is cached per location, and Draw tints the sprites while the
 * object is immune. prevInput keeps the previous frame's input so presses can be detected as
 * edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FantasyLand.BoilerPlate;

namespace FantasyLand.Things
{
    public abstract class Thing
    {
        public Vector2 Location, Velocity;

        /// <summary>
        /// 0 means grounded and ready to jump, 1 up to MaxJumpLength means a jump is still gaining
        /// thrust, and MaxJumpLength means no more thrust this jump.
        /// </summary>
        public double jumpCounter = 0;
        public int doubleJumpsRemaining = 0;
        public double BaseAnimationIndex = 0;
        public bool isStill = true;
        public int ImmuneCounter = 0;
        /// <summary>
        /// Frames the object still counts as alive after its health reaches 0.
        /// </summary>
        public int DeadManWalking = 0;
        /// <summary>
        /// Airborne frames without jump held. Past 7 it locks out jumping, which gives a short
        /// grace period after walking off a ledge.
        /// </summary>
        public int FallCounter = 0;

        protected VirtualInput prevInput = new VirtualInput();

        public Direction FacingDirection = Direction.Right;
        /// <summary>
        /// Keyed by every Direction value and filled by UpdateBumpers. ImmediateBump tests the hit
        /// box shifted one step in each direction. Both dictionaries are empty until the first
        /// UpdateBumpers call.
        /// </summary>
        public Dictionary<Direction, bool> ImmediateBump = new Dictionary<Direction, bool>();
        public Dictionary<Direction, bool> NextBump = new Dictionary<Direction, bool>();

        /// <summary>
        /// jumpCounter starts at MaxJumpLength so no jump can start until the object has landed
        /// once. These virtual calls reach subclass overrides before the subclass constructor body
        /// runs.
        /// </summary>
        public Thing()
        {
            jumpCounter = MaxJumpLength;
            Health = MaxHealth;
        }

        /// <summary>
        /// If the object overlaps the level, it moves up one pixel at a time until it is clear.
        /// Otherwise it moves down until it collides, then steps back one pixel, leaving it resting
        /// just above the ground.
        /// </summary>
        public void FixPosition(Level level)
        {
            bool found = false;
            while (level.CollidesWith(GetHitBoxAt(Location), this))
            {
                Location.Y--;
                found = true;
            }
            if (!found)
            {
                while (!level.CollidesWith(GetHitBoxAt(Location), this))
                    Location.Y++;
                Location.Y--;
            }
        }

        public abstract float Scale { get; }
        public abstract double AnimationSpeed { get; }
        public abstract int BaseAnimationFrameCount { get; }
        public abstract IEnumerable<Drawable> CurrentSprites { get; }

        public virtual bool CanDoubleJump
        {
            get { return false; }
        }

        public virtual float VertFriction
        {
            get { return 0.95f; }
        }

        public virtual float HorizFriction
        {
            get { return 0.5f; }
        }

        public virtual float HorizFrictionFalling
        {
            get { return 0.8f; }
        }

        public virtual float WalkSpeed
        {
            get { return 1; }
        }

        public virtual double MaxJumpLength
        {
            get { return 0; }
        }

        public virtual double InitialJumpSpeed
        {
            get { return 0; }
        }

        public virtual double FinalJumpSpeed
        {
            get { return 0; }
        }

        public virtual Color DrawColor
        {
            get
            {
                return Color.White;
            }
        }

        public virtual Color HurtColor
        {
            get
            {
                return Color.Red;
            }
        }

        public virtual int MaxImmunity
        {
            get
            {
                return 70;
            }
        }

        public virtual int StopBlinkingAtImmunity
        {
            get
            {
                return 1;
            }
        }

        public bool Immune
        {
            get
            {
                return ImmuneCounter > 0;
            }
        }

        public double Health;
        public virtual double MaxHealth
        {
            get
            {
                return 1;
            }
        }

        public bool CanJump
        {
            get
            {
                // All three must be nonzero. The base defaults are 0, so a subclass cannot jump
                // unless it overrides all three.
                return MaxJumpLength > 0 && InitialJumpSpeed != 0 && FinalJumpSpeed != 0;
            }
        }

        public virtual bool IsSolid
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsAlive
        {
            get
            {
                return Health > 0 || DeadManWalking > 0;
            }
        }

        public bool CanCauseDamage
        {
            get
            {
                return Health > 0;
            }
        }

        /// <summary>
        /// The hit-box cache is keyed only on Location. A change in anything else GetHitBoxAt
        /// reads, such as the sprite offset, shows up only after Location changes.
        /// </summary>
        private Vector2? oldLocation;
        private Rectangle? cachedHitBox;

        public Rectangle CurrentHitBox
        {
            get
            {
                if (!cachedHitBox.HasValue || oldLocation != Location)
                {
                    oldLocation = Location;
                    cachedHitBox = GetHitBoxAt(Location);
                }
                return cachedHitBox.Value;
            }
        }
        public abstract Rectangle GetHitBoxAt(Vector2 _loc);

        public virtual VirtualInput GetInput(Level level)
        {
            return new VirtualInput();
        }

        public virtual SpriteEffects GetEffects()
        {
            return FacingDirection == Direction.Left ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
        }

        /// <summary>
        /// NextBump tests the current rectangle moved by each direction with Rectangle.Move.
        /// </summary>
        protected virtual void UpdateBumpers(Level level)
        {
            Rectangle rect = CurrentHitBox;
            foreach (Direction dir in Enum.GetValues(typeof(Direction)))
            {
                ImmediateBump[dir] = level.CollidesWith(GetHitBoxAt(Location + dir.GetDirectionOffset()), this);
                NextBump[dir] = level.CollidesWith(rect.Move(dir, true), this);
            }
        }

        /// <summary>
        /// Has no effect while immune. Otherwise it subtracts the amount, restarts immunity and
        /// pushes the object away from the zone's centre. For example, a zone centre straight to
        /// the left gives a normal of (1,0) and adds 30 to Velocity.X; the push is 1.5 times larger
        /// when the hit is lethal. Only strictly negative health is clamped to 0 and sets
        /// DeadManWalking to 10; health of exactly 0 leaves the counter as it was.
        /// </summary>
        public virtual void TakeDamage(DamageZone dz, double amount)
        {
            if (!Immune)
            {
                Health -= amount;
                ImmuneCounter = MaxImmunity;
                float midX = (dz.HitBox.Left + dz.HitBox.Right) / 2f;
                float midY = (dz.HitBox.Top + dz.HitBox.Bottom) / 2f;
                Vector2 normal = Location - new Vector2(midX, midY);
                normal.Normalize();
                Vector2 mod = new Vector2(30, 50);
                if (Health <= 0)
                    mod *= 1.5f;
                Velocity = Velocity + normal * mod;
                if (Health > MaxHealth) Health = MaxHealth;
                if (Health < 0)
                {
                    Health = 0;
                    DeadManWalking = 10;
                }
            }
        }

        /// <summary>
        /// Spawns 128 particles from the lava tile, raised 64 pixels. Each is aimed in a random
        /// upward direction, normalised, then given a speed between 20 and 128.
        /// </summary>
        public virtual void DoLavaSplash(Level level, Rectangle lavaRect)
        {
            List<Particle> particles = SpriteBatchExt.GetParticles(128, SpriteCache.Instance["PlatformerArt-Redux"],
                TileMap.Lava, lavaRect.Left, lavaRect.Top,
                Color.DarkSalmon, Color.Red, Color.LightSalmon, Color.Salmon, Color.White).ToList();
            foreach (Particle p in particles)
            {
                p.Location.Y -= 64;
                p.Velocity.Y = Utils.Rnd.Next(20, 128) * -1;
                p.Velocity.X = Utils.Rnd.Next() % 40 - 20;
                p.Velocity.Normalize();
                p.Velocity *= (float)Utils.NextDouble(Utils.Rnd, 20, 128);
                p.Size = Utils.Rnd.Next(5, 10);
            }
            Globals.Particles.AddRange(particles);
        }

        /// <summary>
        /// Health is set to 1 and immunity to 0 so the 5-point TakeDamage always lands and is
        /// lethal: 1 − 5 = −4, which clamps to 0. Clearing the counters again afterwards cancels
        /// the 10-frame DeadManWalking, so IsAlive is false immediately. The 8-point upward kick is
        /// added before the knockback.
        /// </summary>
        public virtual void FellIntoLava(Level level, Rectangle lavaRect)
        {
            Health = 1;
            ImmuneCounter = 0;
            DeadManWalking = 0;
            Velocity.Y -= 8;
            TakeDamage(new DamageZone(null, lavaRect, 5, 5), 5);
            ImmuneCounter = 0;
            DeadManWalking = 0;
            DoLavaSplash(level, lavaRect);
        }

        /// <summary>
        /// DeadManWalking is counted down before the alive check, so a dying object gets its
        /// remaining frames and then stops updating.
        /// </summary>
        public virtual void Update(Level level)
        {
            if (DeadManWalking > 0) DeadManWalking--;
            if (!IsAlive) return;
            Rectangle lavaRect;
            if ((lavaRect = level.CollidesWithLava(CurrentHitBox)) != Rectangle.Empty)
            {
                FellIntoLava(level, lavaRect);
            }

            // An object 500 pixels below the bottom of the level is killed.
            if (Location.Y > level.PixelHeight + 500)
            {
                Health = 0;
                return;
            }

            UpdateBumpers(level);

            if (ImmuneCounter > 0) ImmuneCounter--;

            VirtualInput input = GetInput(level);

            // Objects that cannot jump ignore the jump input entirely.
            if (!CanJump)
                input.Jumping = false;

            bool altGravity = false;

            // The animation index wraps modulo the frame count. For example, a Player at 29.8 +
            // 0.6 = 30.4 wraps to 0.4.
            BaseAnimationIndex += AnimationSpeed;
            while (BaseAnimationIndex >= BaseAnimationFrameCount)
                BaseAnimationIndex -= BaseAnimationFrameCount;

            isStill = true;
            if (input.MovementStick.X != 0)
            {
                isStill = false;
                Velocity.X += WalkSpeed * input.MovementStick.X;
                if (input.MovementStick.X < -0.25f)
                    FacingDirection = Direction.Left;
                else if (input.MovementStick.X > 0.25f)
                    FacingDirection = Direction.Right;
            }

            // A double jump needs a fresh press (not held last frame), a remaining double jump,
            // and the first jump's thrust to be used up. Resetting jumpCounter to 0 lets the jump
            // block below start a new jump in this same frame. It also spawns 20 grey dust
            // particles in the lower half of the hit box.
            if (CanDoubleJump && doubleJumpsRemaining > 0 && !prevInput.Jumping && input.Jumping && jumpCounter >= MaxJumpLength)
            {
                jumpCounter = 0;
                doubleJumpsRemaining--;
                Rectangle r = CurrentHitBox;
                r = r.Move(0, r.Height / 2);
                for (int i = 0; i < 20; i++)
                {
                    Vector2 offset = Utils.NextVector2(Utils.Rnd, -10, 10, -10, 10);
                    Vector2 velocity = Velocity;
                    velocity.X += Utils.NextFloat(Utils.Rnd, -20, 20);
                    velocity.Y = -Utils.NextFloat(Utils.Rnd, -15, 30);
                    Globals.Particles.Add(new Particle
                    {
                        BaseColor = new Color(0.7f, 0.7f, 0.7f, Utils.NextFloat(Utils.Rnd, 0.3f, 0.8f)),
                        Location = Utils.NextVector2(Utils.Rnd, r.Left, r.Right, r.Center.Y, r.Bottom) + offset,
                        TTL = Utils.Rnd.Next(20, 80),
                        Size = Utils.NextFloat(Utils.Rnd, 3, 6),
                        Velocity = velocity
                    });
                }
            }
            // A new jump sets Velocity.Y to InitialJumpSpeed. Each later held frame, up to
            // MaxJumpLength, adds Utils.Lerp of InitialJumpSpeed and FinalJumpSpeed at jumpCounter
            // / MaxJumpLength. Releasing jump ends the thrust by setting jumpCounter to the
            // maximum.
            if (jumpCounter <= 0)
            {
                if (input.Jumping)
                {
                    jumpCounter = 1;
                    Velocity.Y = (float)(InitialJumpSpeed);
                    // Marks this frame as thrusting, so gravity below adds 1.5 instead of 3.
                    altGravity = true;
                }
            }
            else
            {
                if (input.Jumping && jumpCounter < MaxJumpLength)
                {
                    altGravity = true;
                    jumpCounter++;
                    Velocity.Y += (float)Utils.Lerp(InitialJumpSpeed, FinalJumpSpeed, jumpCounter / MaxJumpLength);
                }
                else
                {
                    jumpCounter = MaxJumpLength;
                }
            }
            // Moves along the velocity until the hit box would collide with the level. The bumpers
            // checked next are from before this move.
            Location = Utils.AddVectorsUntil(Location, Velocity,
                (loc) => level.CollidesWith(GetHitBoxAt(loc), this));

            // Hitting a ceiling ends the jump's thrust.
            if (ImmediateBump[Direction.Up])
                jumpCounter = MaxJumpLength;

            if (ImmediateBump[Direction.Right] && Velocity.X > 0)
                Velocity.X = 0;
            if (ImmediateBump[Direction.Left] && Velocity.X < 0)
                Velocity.X = 0;

            // Jump state is reset only when jump is not held, so holding the button after landing
            // does not start another jump; a new press is needed.
            if (ImmediateBump[Direction.Down])
            {
                if (!input.Jumping)
                {
                    jumpCounter = 0;
                    doubleJumpsRemaining = 1;
                }
                Velocity.Y = 0;
                Velocity.X *= HorizFriction;
                FallCounter = 0;
            }
            else
            {
                Velocity.Y += (altGravity ? 1.5f : 3);
                Velocity.Y *= VertFriction;
                Velocity.X *= HorizFrictionFalling;

                // Example: walking off a ledge leaves jumpCounter at 0, so jump can still start
                // for the first 7 airborne frames. On the 8th frame FallCounter becomes 8 and the
                // jump is locked out.
                if (!input.Jumping)
                {
                    FallCounter++;
                    if (FallCounter > 7)
                        jumpCounter = MaxJumpLength;
                }
            }

            // Saved for press-edge checks in the next Update, and in Player's door check.
            prevInput = input;
        }

        /// <summary>
        /// Each drawable contributes up to 512 particles at its drawn position. The combined list
        /// is passed to Utils.RandomlyReduce with 512. Every particle then gets a quarter of the
        /// object's velocity.
        /// </summary>
        public virtual IEnumerable<Particle> GetSplat()
        {
            List<Particle> particles = new List<Particle>();
            foreach (Drawable d in CurrentSprites)
            {
                int sx = (int)Math.Round(Location.X + d.Offset.X);
                int sy = (int)Math.Round(Location.Y + d.Offset.Y);
                particles.AddRange(
                    SpriteBatchExt.GetParticles(512, d.Sprite, d.FrameIdx,
                    sx, sy, Scale, GetEffects(), DrawColor));
            }
            Utils.RandomlyReduce(particles, 512);
            foreach (Particle p in particles)
            {
                p.Velocity += Velocity / 4;
            }
            return particles;
        }

        /// <summary>
        /// Draws only drawables whose layer is at or above the requested layer. Each is placed at
        /// Location plus its offset, using the object's scale and facing flip.
        /// </summary>
        private void Draw(SpriteBatch sb, Color color, Layer layer)
        {
            foreach (Drawable d in CurrentSprites)
            {
                if (d.DrawLayer < layer) continue;
                int sx = (int)Math.Round(Location.X + d.Offset.X);
                int sy = (int)Math.Round(Location.Y + d.Offset.Y);
                sb.DrawSprite(d.Sprite, d.FrameIdx,
                    sx, sy, Scale, GetEffects(), color);
            }
        }

        /// <summary>
        /// While ImmuneCounter is at least StopBlinkingAtImmunity, the colour pulses toward
        /// HurtColor by sin((counter % 15) × π/15). This rises from 0 to 1 and back every 15
        /// frames. For example, a counter of 70 gives 70 % 15 = 10, so sin(2π/3) ≈ 0.87, while
        /// multiples of 15 give plain DrawColor.
        /// </summary>
        public virtual void Draw(SpriteBatch sb, Layer layer)
        {
            if (IsAlive)
            {
                Color drawColor = DrawColor;
                if (ImmuneCounter >= StopBlinkingAtImmunity)
                {
                    drawColor = Utils.Lerp(DrawColor, HurtColor, (float)Math.Sin(((ImmuneCounter) % 15) * (Math.PI / 15)));
                }

                Draw(sb, drawColor, layer);
            }
        }
    }
}
