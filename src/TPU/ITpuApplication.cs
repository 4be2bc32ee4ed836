using System;
using System.Xml;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>
    /// The pendant shell as the windows see it: configuration objects, keys, and the host that shows
    /// windows, popups and messages.
    /// </summary>
    public interface ITpuApplication
    {
        /// <summary>Creates the named objects of the configuration.</summary>
        DataManager DataManager { get; }

        /// <summary>Sends a pendant key as if it had been pressed; true when it was consumed.</summary>
        bool TpuKeyDown(TpuKeyEventArgs tpuKey);

        /// <summary>True while the key is held down.</summary>
        bool TpuKeyPressed(enumKeys key);

        /// <summary>The configured shortcut menu of a window class (the element holding its shortcuts), or null.</summary>
        XmlNode GetMenuConfiguration(string windowClassName);

        /// <summary>Shows a window over its parent (parent may be null for a screen).</summary>
        void ShowWindow(TpuWindowBase window, TpuWindowBase parent);

        /// <summary>Removes a finished window and returns to its parent.</summary>
        void FinishWindow(TpuWindowBase window);

        /// <summary>Shows a popup over its owner.</summary>
        void ShowPopup(TpuPopupBase popup, TpuGuiBase owner);

        /// <summary>Removes a finished popup and tells its owner.</summary>
        void FinishPopup(TpuPopupBase popup);

        /// <summary>Shows a text in the message line.</summary>
        void ShowMessage(string text, enumIndicatorType type);

        /// <summary>Shows the waiting indicator.</summary>
        void ShowWaitingMessage(enumIndicatorText text);

        /// <summary>Hides the message line and the waiting indicator.</summary>
        void HideMessage();

        /// <summary>The shortcut bar changed (items, state or active submenu) and must be redrawn.</summary>
        void InvalidateMenu(TpuWindowBase window);
    }
}
