using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>Turns the first hand's click gestures into hotkey commands for the registered handler.</summary>
public sealed class ApplicationHost
{
    public static readonly ApplicationHost Instance = new ApplicationHost();

    public enum HotkeyCommand { LEFTCONTROL, RIGHTCONTROL }

    public delegate void HotkeyHandler(HotkeyCommand command);

    HotkeyHandler handler;
    FingerGesture lastGesture;

    public void SetHotkeyHandler(HotkeyHandler handler)
    {
        this.handler = handler;
    }

    /// <summary>At each idle, calls the handler once when the first hand's gesture has just become a click.</summary>
    public void CheckClickGesture(object sender, EventArgs e)
    {
        FingerGesture gesture = FrameProvider.Instance().GetGesture(FrameProvider.Instance().FirstKey());
        if (gesture != lastGesture && handler != null)
        {
            if (gesture == FingerGesture.LEFT_CLICK)
            {
                handler(HotkeyCommand.LEFTCONTROL);
            }
            else if (gesture == FingerGesture.RIGHT_CLICK)
            {
                handler(HotkeyCommand.RIGHTCONTROL);
            }
        }
        lastGesture = gesture;
    }
}

public sealed class MouseController
{
    public static void MoveCursor(PointF position)
    {
        Cursor.Position = Point.Round(position);
    }

    /// <summary>Leaves the pointer where it is.</summary>
    public static void StopCursor()
    {
    }
}

public sealed class StatusLogger
{
    public static readonly StatusLogger Instance = new StatusLogger();

    public void Log(string text)
    {
        Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + text);
    }
}
