/*
 * Builds composable key conditions evaluated against a keyboard snapshot. KeyQueryAnd and
 * KeyQueryOr hold lists of child queries. The implicit conversion from Keys wraps a key in
 * SimpleKeyQuery, so Keys and queries mix freely in constructors, for example new KeyQueryOr(new
 * KeyQueryAnd(Alt, Enter), F12).
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;

namespace FantasyLand.BoilerPlate {
    public class SimpleKeyQuery : KeyQuery {
        public Keys Key;

        public override bool GetState(KeyboardState state) {
            return state.IsKeyDown(Key);
        }
    }

    public class KeyQueryAnd : KeyQuery {
        public List<KeyQuery> Keys { get; private set; }

        public KeyQueryAnd() {
            Keys = new List<KeyQuery>();
        }

        public KeyQueryAnd(params KeyQuery[] kq) : this() {
            Keys.AddRange(kq);
        }

        public override bool GetState(KeyboardState state) {
            // An empty list is false. Null entries are skipped, so a list holding only nulls is
            // true.
            if (!Keys.Any()) { return false; }
            foreach (var key in Keys) {
                if (key != null && !key.GetState(state)) return false;
            }
            return true;
        }
    }

    public class KeyQueryOr : KeyQuery {
        public List<KeyQuery> Keys { get; private set; }

        public KeyQueryOr() {
            Keys = new List<KeyQuery>();
        }

        public KeyQueryOr(params KeyQuery[] kq)
            : this() {
            Keys.AddRange(kq);
        }

        public override bool GetState(KeyboardState state) {
            // Null entries are skipped, and an empty list or a list of only nulls is false.
            if (Keys.Any()) {
                foreach (var key in Keys) {
                    if (key != null && key.GetState(state)) return true;
                }
            }
            return false;
        }
    }

    public abstract class KeyQuery {
        public abstract bool GetState(KeyboardState state);

        /// <summary>
        /// These instances are shared, so adding to their Keys lists changes every query that uses
        /// them.
        /// </summary>
        public static readonly KeyQuery Alt = new KeyQueryOr(Keys.LeftAlt, Keys.RightAlt);
        public static readonly KeyQuery Shift = new KeyQueryOr(Keys.LeftShift, Keys.RightShift);
        public static readonly KeyQuery Control = new KeyQueryOr(Keys.LeftControl, Keys.RightControl);
        public static readonly KeyQuery Windows = new KeyQueryOr(Keys.LeftWindows, Keys.RightWindows);

        /// <summary>
        /// Each conversion creates a new SimpleKeyQuery.
        /// </summary>
        public static implicit operator KeyQuery(Keys key) {
            return new SimpleKeyQuery() { Key = key };
        }
    }
}
