/*
 * Holds the settings for a dialog host window: the OK button text, the window size and which
 * buttons are visible.
 */
namespace Obrabex.ControlLibraries.DialogViews.Models
{
    public sealed class Configuration : IConfigureHost
    {
        /// <summary>
        /// Defaults give a 220 by 600 window with both OK and Cancel shown.
        /// </summary>
        public Configuration(string okText, int windowHeight = 220, int windowWidth = 600, bool showOk = true, bool showCancel = true)
        {
            ShowOk = showOk;
            ShowCancel = showCancel;
            WindowHeight = windowHeight;
            WindowWidth = windowWidth;
            OkText = okText;
        }

        /// <summary>
        /// Only OkText can be changed after construction; the other values are fixed by the
        /// constructor.
        /// </summary>
        public string OkText { get; set; }

        public bool ShowCancel { get; private set; }

        public bool ShowOk { get; private set; }

        public int WindowHeight { get; private set; }

        public int WindowWidth { get; private set; }
    }
}
