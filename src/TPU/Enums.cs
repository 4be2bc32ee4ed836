using System;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>Pendant keys, mapped from the keyboard by the shell.</summary>
    public enum enumKeys
    {
        None = 0,
        LeftArrowKey,
        RightArrowKey,
        UpArrowKey,
        DownArrowKey,
        EnterKey,
        Return = EnterKey,
        Cancel,
        LShiftKey,
        RShiftKey,
        KEY_HOME,
        KEY_END,
        F5,
        F6,
        Play,
        Stop
    }

    /// <summary>Buttons and icon of a TpuPopupMessage.</summary>
    [Flags]
    public enum Buttons
    {
        None = 0,
        OK = 0x0001,
        Ok = OK,
        Cancel = 0x0002,
        Yes = 0x0004,
        No = 0x0008,
        YesNo = Yes | No,
        Help = 0x0010,
        Default = 0x0020,
        AutoSize = 0x0040,
        Question = 0x0100,
        Information = 0x0200,
        Warning = 0x0400,
        Error = 0x0800,
        IconError = Error
    }

    /// <summary>Kind of a message in the message line.</summary>
    public enum enumIndicatorType
    {
        Info,
        OK,
        Warning,
        Error
    }

    /// <summary>Text of the waiting indicator.</summary>
    public enum enumIndicatorText
    {
        Loading,
        RetrievingData,
        SendingData,
        Running
    }

    /// <summary>Event handler with a typed sender.</summary>
    public delegate void EventHandler<TSender, TArgs>(TSender sender, TArgs e);
}
