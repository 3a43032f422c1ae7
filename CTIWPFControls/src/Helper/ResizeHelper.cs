using System.Windows;
using CTIWPFControls.Properties;

namespace CTIWPFControls.Helper
{
    /// <summary>
    /// Persistent save of window size dimensions
    /// </summary>
    public class ResizeHelper
    {
        #region Methods
        /// <summary>
        /// Save size of floating balloon to settings
        /// </summary>
        /// <param name="win">win</param>
        public static void SaveSize(FrameworkElement win)
        {
            // ActualWidth and ActualHeight are 0 until the element has gone through layout. Saving
            // before then stores a size that LoadSize ignores.
            Settings.Default.BalloonStandardSize = new Point(win.ActualWidth, win.ActualHeight);
            Settings.Default.Save();
        }

        /// <summary>
        /// Save balloon size to settings
        /// </summary>
        /// <param name="width">width</param>
        /// <param name="height">height</param>
        public static void SaveSize(int width, int height)
        {
            Settings.Default.BalloonStandardSize = new Point(width, height);
            Settings.Default.Save();
        }

        /// <summary>
        /// recalculate size
        /// </summary>
        /// <param name="win">win</param>
        public static void LoadSize(FrameworkElement win)
        {
            try
            {
                var p = Settings.Default.BalloonStandardSize;
                // A stored width or height of 0 means no size has been saved, so the element keeps
                // its XAML size. For example, (0, 300) is skipped entirely.
                if (p.X == 0 || p.Y == 0)
                    {
                    return;
                    }

                {
                    win.Width = p.X;
                    win.Height = p.Y;
                }
            }
            catch
                {
                // we dont care about this exception because its only for design purpose...
            }
        }
        #endregion
    }
}
