// Stand-in for Windows Forms' MessageBox and Application (Windows Forms is not part of .NET on
// Linux): the message goes to the standard error stream under its caption.
namespace System.Windows.Forms
{
    public enum MessageBoxButtons
    {
        OK,
    }

    public enum MessageBoxIcon
    {
        Error = 16,
    }

    public static class MessageBox
    {
        public static void Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            Console.Error.WriteLine(caption);
            Console.Error.WriteLine(text);
        }
    }

    public static class Application
    {
        /// <summary>
        /// Ends Windows Forms' message loops; the game runs none, so there is nothing to end.
        /// </summary>
        public static void Exit()
        {
        }
    }
}
