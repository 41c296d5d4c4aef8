/*
 * Keeps a 2D camera centre over a fixed virtual resolution and builds the matrices that drawing
 * code reads from it. Update rebuilds View, Projection and the sprite-batch matrices whenever the
 * virtual or back-buffer size changes. SetBounds limits where the view may go. ForceLookAt and
 * PanTowards both pass a target to __ForceLookAt, which stores the unclamped target in AX/AY,
 * clamps the centre into GX/GY and rebuilds World. World stays null until one of those two methods
 * has been called.
 */
using System;
using Microsoft.Xna.Framework;

namespace FantasyLand.BoilerPlate {
    public class Camera {
        /// <summary>
        /// The target before clamping. PanTowards steps from here, so this point can sit outside
        /// the bounds while GX/GY stay inside them.
        /// </summary>
        private double AX, AY;
        public double GX;
        public double GY;

        public int VirtualWidth { get; private set; }
        public int VirtualHeight { get; private set; }
        public int BackBufferWidth { get; private set; }
        public int BackBufferHeight { get; private set; }

        /// <summary>
        /// Clip rectangle in world units. The constructor opens all four sides by calling SetBounds
        /// with nulls.
        /// </summary>
        private double cX1, cY1, cX2, cY2;

        public Matrix View { get; private set; }
        public Matrix[] World { get; private set; }
        public Matrix Projection { get; private set; }
        public Matrix SpriteBatchProjection { get; private set; }
        public Matrix SpriteBatchScaleMatrix { get; private set; }

        public Vector4 ClipBounds {
            get {
                return new Vector4((float)cX1, (float)cY1, (float)cX2, (float)cY2);
            }
        }

        /// <summary>
        /// A null side falls back to a huge magnitude, which leaves that side unlimited in
        /// practice. New bounds are only applied at the next look-at call.
        /// </summary>
        public void SetBounds(double? x1, double? y1, double? x2, double? y2) {
            cX1 = x1.HasValue ? x1.Value : -1.7014117331926443e+38;
            cY1 = y1.HasValue ? y1.Value : -1.7014117331926443e+38;
            cX2 = x2.HasValue ? x2.Value : 1.7014117331926443e+38;
            cY2 = y2.HasValue ? y2.Value : 1.7014117331926443e+38;
        }

        public Camera(int vWidth, int vHeight, int bbWidth, int bbHeight) {
            Update(vWidth, vHeight, bbWidth, bbHeight);
            SetBounds(null, null, null, null);
        }

        /// <summary>
        /// The starting sizes are all zero and every argument must be at least 1, so the first call
        /// always builds the matrices. Later calls with unchanged sizes do nothing.
        /// </summary>
        public void Update(int vWidth, int vHeight, int bbWidth, int bbHeight) {
            if (vWidth < 1)
                throw new ArgumentOutOfRangeException("vWidth");
            if (vHeight < 1)
                throw new ArgumentOutOfRangeException("vHeight");
            if (bbWidth < 1)
                throw new ArgumentOutOfRangeException("bbWidth");
            if (bbHeight < 1)
                throw new ArgumentOutOfRangeException("bbHeight");

            if (BackBufferWidth != bbWidth ||
                BackBufferHeight != bbHeight ||
                VirtualWidth != vWidth ||
                VirtualHeight != vHeight) {
                // update vars
                VirtualWidth = vWidth;
                VirtualHeight = vHeight;
                BackBufferWidth = bbWidth;
                BackBufferHeight = bbHeight;

                // update transform matrices
                View = Matrix.CreateLookAt(new Vector3(0, 0, -1), Vector3.Zero, Vector3.Down);
                Projection = Matrix.CreateOrthographic(VirtualWidth, VirtualHeight, 100, -100);

                // Maps virtual pixels to back-buffer pixels. For example, virtual 640x360 on a
                // 1280x720 back buffer scales by 2 on both axes.
                SpriteBatchScaleMatrix = Matrix.CreateScale(
                    (float)BackBufferWidth / VirtualWidth,
                    (float)BackBufferHeight / VirtualHeight,
                    1f);
                SpriteBatchProjection = Matrix.CreateTranslation(VirtualWidth / 2f, VirtualHeight / 2f, 0);
            }
        }

        public bool PanTowards(Vector2 location) {
            return PanTowards(location.X, location.Y);
        }

        /// <summary>
        /// Moves the target at most 16 units per call toward (x, y). It returns true only when the
        /// remaining distance was already under 16. Example: going from (0,0) toward (100,0), the
        /// step is (16,0) and the result is false.
        /// </summary>
        public bool PanTowards(double x, double y) {
            var _isDone = true;

            var vector = new Vector2((float)(x - AX), (float)(y - AY));
            if (vector.LengthSquared() >= 16 * 16) {
                vector.Normalize();
                vector *= 16;
                _isDone = false;
            }

            // contrain within clip
            __ForceLookAt(AX + vector.X, AY + vector.Y);

            return _isDone;
        }

        public void ForceLookAt(Vector2 location) {
            ForceLookAt(location.X, location.Y);
        }

        public void ForceLookAt(double x, double y) {
            __ForceLookAt(x, y);
            // Unlike PanTowards, the target snaps to the clamped centre, so a later pan starts
            // from where the view really is.
            AX = GX;
            AY = GY;
        }

        private void __ForceLookAt(double x, double y) {

            AX = x;
            AY = y;

            // These are integer halves, so an odd width such as 641 gives 320.
            var vW2 = VirtualWidth / 2;
            var vH2 = VirtualHeight / 2;

            if (x - vW2 < cX1) {
                x = cX1 + vW2;
            }
            if (y - vH2 < cY1) {
                y = cY1 + vH2;
            }
            // When the view is wider than the bounds, this pushes x back past the left edge, and
            // the checks below then centre the view on the bounds instead. Example: with bounds
            // 0..100 and width 200, x goes from 50 to 100, then to 0, then back to 50.
            if (x + vW2 >= cX2) {
                x = cX2 - vW2;
            }
            if (y + vH2 >= cY2) {
                y = cY2 - vH2;
            }

            if (x - vW2 < cX1) {
                x = cX1 + (cX2 - cX1) / 2;
            }
            if (y - vH2 < cY1) {
                y = cY1 + (cY2 - cY1) / 2;
            }

            GX = x;
            GY = y;

            // There is one translation per horizontal factor (0.98, 1 and 1.02), so index 0
            // scrolls 2% slower and index 2 scrolls 2% faster than the camera. Vertical movement
            // is the same for all three.
            World = new[] { 
                Matrix.CreateTranslation((float)(-GX * 0.98), (float)-GY, 0), 
                Matrix.CreateTranslation((float)-GX, (float)-GY, 0),
                Matrix.CreateTranslation((float)(-GX * 1.02), (float)-GY, 0)
            };
        }

        public Rectangle GetViewport() {
            return new Rectangle(
                (int)(GX - VirtualWidth / 2), (int)(GY - VirtualHeight / 2),
                VirtualWidth, VirtualHeight);
        }

        /// <summary>
        /// Returns the visible rectangle grown by 192 on every side. For example, 640x360 centred
        /// at (320,180) gives (-192,-192,1024,744).
        /// </summary>
        public Rectangle GetTiledViewport() {
            const int v2 = 192;

            return new Rectangle(
                (int)(GX - VirtualWidth / 2) - v2, (int)(GY - VirtualHeight / 2) - v2,
                VirtualWidth + v2 * 2, VirtualHeight + v2 * 2);
        }
    }
}
