// Stand-in for Windows Forms' Screen (Windows Forms is not part of .NET on Linux): Bounds is the
// size of the display the game runs on, as MonoGame's default adapter reports it.
using System.Drawing;
using Microsoft.Xna.Framework.Graphics;

namespace System.Windows.Forms
{
    public class Screen
    {
        public Rectangle Bounds { get; private set; }

        public static Screen FromHandle(IntPtr handle)
        {
            var mode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
            return new Screen { Bounds = new Rectangle(0, 0, mode.Width, mode.Height) };
        }
    }
}
