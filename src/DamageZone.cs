/*
 * Models a timed damage area held by an owner thing. On each update it hits every other non-immune
 * thing whose hit box overlaps its own, asking a callback for the amount per victim. It counts
 * down a time-to-live, and it reads as dead once that reaches zero or once the owner can no longer
 * cause damage.
 */
namespace FantasyLand
{
    using System;

    using BoilerPlate;

    using Microsoft.Xna.Framework;

    using Things;

    public class DamageZone
    {
        private readonly Func<DamageZone, Thing, double> getDamageAmount;

        /// <summary>
        /// Wraps the fixed amount in a callback that ignores both zone and victim, so both
        /// constructors share one Update path.
        /// </summary>
        public DamageZone(Thing owner, Rectangle hitBox, double amount, int ttl) :
            this(owner, hitBox, ttl, (dz, thing) => amount)
        {
        }

        public DamageZone(Thing owner, Rectangle hitBox, int ttl, Func<DamageZone, Thing, double> getDamageAmount)
        {
            this.Owner = owner;
            this.HitBox = hitBox;
            this.TTL = ttl;
            this.getDamageAmount = getDamageAmount;
        }

        public Thing Owner { get; private set; }

        public virtual Rectangle HitBox { get; private set; }

        public int TTL;

        public bool IsAlive
        {
            get
            {
                // Update never checks this, so whoever holds the zone must drop it once it reads
                // dead.
                if (TTL <= 0) return false;
                if (Owner != null && !Owner.CanCauseDamage) return false;
                return true;
            }
        }

        public void Update(Level level)
        {
            // TTL drops before the hit test, so a zone made with ttl 1 still hits during its
            // single update and then reads dead.
            TTL--;
            // An empty hit box skips the scan, so such a zone only ticks down.
            if (this.HitBox != Rectangle.Empty)
            {
                foreach (var victim in level.Things)
                {
                    if (victim != null &&
                        victim != this.Owner &&
                        !victim.Immune &&
                        this.HitBox.CollidesWith(victim.CurrentHitBox))
                    {
                        var dmg = this.getDamageAmount(this, victim);
                        // A zero amount skips TakeDamage entirely, while negative amounts are
                        // still passed on.
                        if (dmg != 0)
                        {
                            victim.TakeDamage(this, dmg);
                        }
                    }
                }
            }
        }
    }
}
