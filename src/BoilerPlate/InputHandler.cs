/*
 * Holds one static keyboard snapshot per poll plus the previous one. Poll must run once per update
 * so that Prev and Current differ by exactly one frame. IsKeyDown and IsKeyUp read only Current.
 * KeyPressed and KeyReleased compare both snapshots, so each is true for a single poll. Both
 * snapshots hold default state until the first Poll.
 */
using Microsoft.Xna.Framework.Input;

namespace FantasyLand.BoilerPlate {
    public static class InputHandler {
        public static KeyboardState Prev;
        public static KeyboardState Current;

        public static void Poll() {
            Prev = Current;
            Current = Keyboard.GetState();
        }

        public static bool IsKeyDown(Keys key) {
            return Current.IsKeyDown(key);
        }

        public static bool IsKeyUp(Keys key) {
            return Current.IsKeyUp(key);
        }

        public static bool IsKeyDown(KeyQuery query) {
            return query.GetState(Current);
        }

        public static bool IsKeyUp(KeyQuery query) {
            return !query.GetState(Current);
        }

        public static bool KeyPressed(Keys key) {
            return Prev.IsKeyUp(key) && Current.IsKeyDown(key);
        }

        public static bool KeyReleased(Keys key) {
            return Prev.IsKeyDown(key) && Current.IsKeyUp(key);
        }

        public static bool KeyPressed(KeyQuery query) {
            // For a combination, the edge is on the whole query, so Alt+Enter fires when the last
            // needed key goes down.
            return !query.GetState(Prev) && query.GetState(Current);
        }

        public static bool KeyReleased(KeyQuery query) {
            return query.GetState(Prev) && !query.GetState(Current);
        }
    }
}
