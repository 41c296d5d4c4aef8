using System;
using System.Windows.Forms;

namespace FantasyLand
{
#if WINDOWS || LINUX
    /// <summary>
    /// The main class.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                using (var game = new Game1())
                    game.Run();
            }
            catch (System.Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Exception Details:" + e.ToString(), "Oh Shit!  Oh Shit!  Oh Shit!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }
        }
    }
#endif
}
