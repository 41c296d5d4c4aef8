/*
 * A breakable jar that claims the first Jar command whose rectangle overlaps it, then removes that
 * command from the level so no other jar can take it. Before the jar breaks, the command's
 * NormalText shows as sign text whenever the player stands in the command rectangle. When its
 * health reaches zero it smashes once: it becomes non-solid, spawns particles, refills the
 * player's health and, for a DoubleJumpJar, grants double jump. After that it shows PowerText1,
 * PowerText2 and so on, each time the sign text expires. Checks use level.Player, but the effects
 * go to Globals.Player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FantasyLand.BoilerPlate;

namespace FantasyLand.Things
{
    public class Jar : Thing
    {
        public LevelCommand Command = null;
        /// <summary>
        /// Nothing in this class clears it, so IsAlive stays true after smashing; the jar remains
        /// in Level.Things and Draw hides it instead.
        /// </summary>
        public bool __alive = true;
        /// <summary>
        /// Set when a command is claimed. A DoubleJumpJar stays invalid if the player can already
        /// double jump, which suppresses its texts but not the smash effects.
        /// </summary>
        public bool __validJar = false;
        private bool isSolid = true;
        public bool Smashed = false;
        /// <summary>
        /// Counter for the next PowerText key; it grows on each frame the sign text has expired
        /// after the smash, even after the texts run out.
        /// </summary>
        public int powerTextNumber = 0;
        
        public override bool IsAlive
        {
            get
            {
                return this.__alive;
            }
        }

        public override float Scale
        {
            get
            {
                return 1.0f;
            }
        }

        public override double AnimationSpeed
        {
            get
            {
                return 0.25;
            }
        }

        public override int BaseAnimationFrameCount
        {
            get
            {
                return 30;
            }
        }

        public override Color HurtColor
        {
            get
            {
                return Color.White;
            }
        }

        public override int MaxImmunity
        {
            get
            {
                return 10;
            }
        }

        public override bool IsSolid
        {
            get
            {
                return this.isSolid;
            }
        }

        public override IEnumerable<Drawable> CurrentSprites
        {
            get
            {
                yield return new Drawable {
                    DrawLayer = Layer.Level,
                    FrameIdx = (int)Math.Round(this.BaseAnimationIndex),
                    Sprite = SpriteCache.Instance["Taco-Jar"]
                };
            }
        }

        /// <summary>
        /// Jar collision bounding box..
        /// </summary>
        /// <param name="_loc"></param>
        /// <returns></returns>
        public override Rectangle GetHitBoxAt(Vector2 _loc)
        {
            // Builds a 62 by 62 box starting 31 pixels up and left of the rounded location, so
            // (100, 100) covers 69 through 130 on each axis.
            int base_x_left = (int)Math.Round(_loc.X);
            int base_y_top = (int)Math.Round(_loc.Y);

            return new Rectangle(
                base_x_left-31,
                base_y_top-31,
                62,
                62
            );
        }

        public override void Update(Level level)
        {
            // The base update runs before the early returns, so the jar keeps its base behavior
            // while the player is missing or dead; everything below pauses then.
            base.Update(level);

            if (level == null)
            {
                return;
            }
            if (level.Player == null)
            {
                return;
            }
            if (!level.Player.IsAlive)
            {
                return;
            }

            // figure out if we're on a command
            if (this.Command == null)
            {
                // The type match here is case-sensitive, unlike Level.Doors. The claim is retried
                // each frame until some command overlaps the hit box.
                this.Command = level.Commands.Where(cmd =>
                    "Jar".Equals(cmd.CommandType) &&
                    cmd.Location.CollidesWith(this.CurrentHitBox)
                ).FirstOrDefault();

                if (this.Command != null)
                {
                    // Removing the command makes the claim exclusive, and Level.Reset does not put
                    // it back.
                    level.Commands.Remove(this.Command);
                    this.__validJar = true;
                    if ("DoubleJumpJar".Equals(this.Command?.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        if (Globals.Player.CanDoubleJump)
                        {
                            this.__validJar = false; // You can't given the ability to double jump twice.
                        }
                    }
                }
            }

            // if we found a command
            if (this.Command != null && this.__validJar)
            {
                // Have we hit it?
                if (!Smashed)
                {
                    // figure out if the player collides with the command region
                    // and we're not smashed
                    if (Globals.Player.CurrentHitBox.CollidesWith(this.Command.Location))
                    {
                        // This is refreshed on each frame the player overlaps, so the text
                        // persists during the overlap and for the TTL count afterwards.
                        Globals.SignText = this.Command["NormalText"];
                        Globals.SignTextTTL = 120;
                    }
                }
                else if (Globals.SignTextTTL <= 0)
                {
                    this.powerTextNumber += 1;
                    // Keys run PowerText1, PowerText2 and onward; when a lookup gives null or
                    // empty, nothing new is shown.
                    string powerText = this.Command[$"PowerText{this.powerTextNumber}"];
                    if (!string.IsNullOrEmpty(powerText))
                    {
                        // display the power up text.
                        Globals.SignText = powerText;
                        Globals.SignTextTTL = 200;
                    }
                }
            }

            // If we're dead, spawn the splat
            if (this.Health <= 0 && !this.Smashed)
            {
                // The Smashed flag makes this block run once; clearing isSolid stops
                // Level.CollidesWith from treating the broken jar as a wall.
                this.Smashed = true;
                this.isSolid = false;
                Globals.Particles.AddRange(this.GetSplat());

                if ("DoubleJumpJar".Equals(this.Command?.Name, StringComparison.OrdinalIgnoreCase))
                {
                    Globals.Player.__canDoubleJump = true;
                }
                Globals.Player.Health = Globals.Player.MaxHealth;
            }
        }

        public override void Draw(SpriteBatch sb, Layer layer)
        {
            // Health above zero is the visibility test, so a smashed jar stays in the world but
            // draws nothing.
            if (this.Health > 0)
            {
                base.Draw(sb, layer);
            }
        }

    }
}
