using System.Windows.Forms;

namespace SimplesNet
{
    public enum PositionX
    {
        CenterX
    }

    public enum PositionY
    {
        CenterY
    }

    /// <summary>
    /// Where a window of a given size sits by default on a screen's working area.
    /// </summary>
    public static class UIHelper
    {
        public static double GetDefaultTopPosition(Screen screen, double height, PositionY position = PositionY.CenterY)
        {
            return screen.WorkingArea.Top + (screen.WorkingArea.Height - height) / 2;
        }

        public static double GetDefaultLeftPosition(Screen screen, double width, PositionX position = PositionX.CenterX)
        {
            return screen.WorkingArea.Left + (screen.WorkingArea.Width - width) / 2;
        }
    }
}
