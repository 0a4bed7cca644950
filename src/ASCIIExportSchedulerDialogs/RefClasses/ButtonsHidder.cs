/*
 * Strips window chrome from a WPF Window through Win32 calls. A factory creates the helper with
 * two flags, the constructor hooks the window's SourceInitialized event, and the handler edits the
 * native window once its handle exists. Depending on the flags, it removes the minimize and
 * maximize boxes and grays the matching system-menu commands, or it switches to a modal dialog
 * frame and clears both window icons.
 */
using System;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows;

namespace SimplesNET.SimplesWPF
{
    /// <summary>
    /// Instances come only from CreateHidder; the window's event subscription keeps the object
    /// alive, so callers need not hold a reference.
    /// </summary>
    class ButtonsHidder
    {
        #region Imports

        [DllImport("user32.dll")]
        private static extern Int32 GetWindowLong(
           IntPtr hWnd,
           Int32 nIndex);

        [DllImport("user32.dll")]
        private static extern Int32 SetWindowLong(
           IntPtr hWnd,
           Int32 nIndex,
           Int32 dwNewLong);

        [DllImport("user32.dll")]
        private static extern Int32 SendMessage(
           IntPtr hWnd,
           UInt32 Msg,
           IntPtr wParam,
           IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern Boolean SetWindowPos(
           IntPtr hwnd,
           IntPtr hwndInsertAfter,
           Int32 x,
           Int32 y,
           Int32 width,
           Int32 height,
           UInt32 flags);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr GetSystemMenu(
            IntPtr hWnd, 
            Boolean bRevert);

        [DllImport("user32.dll")]
        private static extern Boolean EnableMenuItem(
            IntPtr hMenu, 
            UInt32 uIDEnableItem, 
            UInt32 uEnable);

        #endregion Imports

        #region Constants

        private const Int32 GWL_STYLE = -16;

        private const Int32 GWL_EXSTYLE = -20;

        private const Int32 WS_MAXIMIZEBOX = 0x00010000;
        private const Int32 WS_MINIMIZEBOX = 0x00020000;
        private const Int32 WS_THICKFRAME = 0X00040000;

        private const Int32 WS_EX_DLGMODALFRAME = 0x00000001;

        private const Int32 SWP_NOSIZE = 0x0001;
        private const Int32 SWP_NOMOVE = 0x0002;
        private const Int32 SWP_NOZORDER = 0x0004;
        private const Int32 SWP_FRAMECHANGED = 0x0020;

        private const Int32 WS_CAPTION = 0x00C00000;
        private const Int32 WS_VISIBLE = 0x10000000;
        private const Int32 WS_CLIPSIBLINGS = 0x04000000;
        private const Int32 WS_CLIPCHILDREN = 0x02000000;
        private const Int32 WS_SYSMENU = 0x00080000;
        private const Int32 WS_OVERLAPPED = 0x00000000;

        private const UInt32 WM_SETICON = 0x0080;
        private const Int32 ICON_SMALL = 0;
        private const Int32 ICON_BIG = 1;

        private const Int32 SC_MAXIMIZE = 0xF030;
        private const Int32 SC_MINIMIZE = 0xF020;
        private const Int32 SC_RESTORE = 0xF120;
        private const Int32 SC_SIZE = 0xF000;
        private const UInt32 MF_ENABLED = 0x00000000;
        private const UInt32 MF_GRAYED = 0x00000001;

        #endregion Constants

        #region Variables

        /// <summary>
        /// Both flags are assigned by CreateHidder after the constructor runs, and they are only
        /// read when SourceInitialized fires, so the late assignment still counts as long as the
        /// native window has not been created yet.
        /// </summary>
        private Boolean HideDialogIcon;

        private Boolean HideButtons;

        private Window owner;

        #endregion Variables

        #region Constructor

        /// <summary>
        /// Приватный конструктор
        /// </summary>
        private ButtonsHidder()
        {
        }

        private ButtonsHidder(Window _owner)
        {
            //Значения по-умолчанию: внешний вид - видимый
            //кнопки - видимый набор кнопок
            owner = _owner;
            // Native styles can only be changed once the window handle exists, so all the work
            // waits for SourceInitialized; if the helper is created after that point, the handler
            // never runs.
            owner.SourceInitialized += Owner_SourceInitialized;
        }

        #endregion Constructor

        #region Public

        /// <summary>
        /// Создатель Hidder'ов
        /// </summary>
        /// <param name="owner">Форма-владелец</param>
        /// <returns>Возвращает созданный Hidder</returns>
        public static ButtonsHidder CreateHidder(Window owner)
        {
            // By default, both the buttons and the icon are hidden.
            return CreateHidder(owner, true, true);
        }

        /// <summary>
        /// Создатель Hidder'ов
        /// </summary>
        /// <param name="owner">Форма-владелец</param>
        /// <param name="bHideDialogIcon">Видимость иконки</param>
        /// <param name="bHideButtons">Видимость кнопок на форме</param>
        /// <returns>Возвращает созданный Hidder</returns>
        public static ButtonsHidder CreateHidder(Window owner, Boolean bHideDialogIcon, Boolean bHideButtons)
        {
            return new ButtonsHidder(owner)
                       {
                           HideDialogIcon = bHideDialogIcon, 
                           HideButtons = bHideButtons
                       };
        }


        #endregion Public

        #region Events

        /// <summary>
        /// The style edits only show after the SetWindowPos call with SWP_FRAMECHANGED at the end,
        /// which leaves position, size and z-order unchanged.
        /// </summary>
        private void Owner_SourceInitialized(object sender, EventArgs e)
        {
            // There is nothing to do when both flags are off.
            if (!(HideButtons || HideDialogIcon))
                return;

            IntPtr handle = new WindowInteropHelper(owner).Handle;
            if (handle == IntPtr.Zero)
                return;


            // With bRevert false, this returns the window's own copy of the system menu, which
            // both the button branch and the resize branch then edit.
            IntPtr hSysMenu = GetSystemMenu(handle, false);
            
            if (HideButtons)
            {
                Int32 vRetVal = GetWindowLong(handle, GWL_STYLE);
                // Clears the two box bits from the current style; for example, 0x00CF0000 becomes
                // 0x00CC0000, while other bits such as the resizable frame stay as they are.
                SetWindowLong(handle, GWL_STYLE, (vRetVal
                                                    & ~WS_MAXIMIZEBOX
                                                    & ~WS_MINIMIZEBOX));
                // The system menu keeps its own Maximize, Minimize and Restore commands, so these
                // are grayed separately by command ID.
                EnableMenuItem(hSysMenu, SC_MAXIMIZE, MF_GRAYED);
                EnableMenuItem(hSysMenu, SC_MINIMIZE, MF_GRAYED);
                EnableMenuItem(hSysMenu, SC_RESTORE, MF_GRAYED);
            }

            // This check does not depend on HideButtons: a NoResize window gets its Size command
            // grayed even when only the icon is hidden.
            if(owner.ResizeMode == ResizeMode.NoResize)
                EnableMenuItem(hSysMenu, SC_SIZE, MF_GRAYED);

            Int32 vExRetVal=-1;

            if(HideDialogIcon)
            {
                vExRetVal = GetWindowLong(handle, GWL_EXSTYLE);
                // Adding the dialog-modal frame bit and then setting both the small and the big
                // icon to a null handle drops the icon from the title bar.
                SetWindowLong(handle, GWL_EXSTYLE, (vExRetVal
                                                   | WS_EX_DLGMODALFRAME));   
                SendMessage(handle, WM_SETICON, new IntPtr(ICON_SMALL), IntPtr.Zero);
                SendMessage(handle, WM_SETICON, new IntPtr(ICON_BIG), IntPtr.Zero);
            }

            //Frame redraw
            SetWindowPos(handle, IntPtr.Zero, 0, 0, 0, 0,
                                    SWP_NOZORDER
                                    | SWP_FRAMECHANGED
                                    | SWP_NOSIZE
                                    | SWP_NOMOVE
                                        );
            return;
        }
        #endregion Events
    }
}
