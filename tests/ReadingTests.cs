/*
 * Runs the reading path from a sensor update through HandTracker and FrameProvider to the hotkeys
 * of ApplicationHost and the pointer moves of MouseController. Gesture reading, once started,
 * stays on, so the ByName orderer runs the tests as A, B, C, and the later tests depend on that
 * state.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

/// <summary>Gesture reading, once turned on, stays on: these run in name order.</summary>
[TestCaseOrderer("ByName", "FingerGestures.Tests")]
public class ReadingTests
{
    /// <summary>Shows made hands as the sensor's current frame and refreshes the gestures.</summary>
    static bool Show(params int[][] poses)
    {
        OpenNiSensor.GetInstance().Update();
        ushort[] depth = new ushort[640 * 480];
        for (int i = 0; i < poses.Length; i++)
        {
            // Hands are placed 300 px apart along y 240, at x 150, 450 and so on, so no more than
            // two fit in the 640-wide frame.
            Frames.Hand(depth, 150 + 300 * i, 240, poses[i]);
        }
        // The frame takes the sensor's FrameID from just after Update, so each call to Show gives
        // Refresh a new frame to read.
        HandTracker.GetInstance().FindHands(Frames.Frame(OpenNiSensor.GetInstance().GetDepthGenerator().GetMetaData().FrameID, depth));
        return FrameProvider.Instance().Refresh();
    }

    [Fact]
    public void A_RefreshStoresGesturesOnlyWhileReadingIsOn()
    {
        FrameProvider frames = FrameProvider.Instance();
        // Before reading is started, Refresh still succeeds but leaves the gesture NULL; a second
        // Refresh with no new frame returns false.
        Assert.True(Show(Frames.ONE, Frames.TWO));
        Assert.Equal(FingerGesture.NULL, frames.GetGesture(1));
        Assert.False(frames.Refresh());

        Engine.Instance.StartGestureReading();
        Assert.True(Show(Frames.ONE, Frames.TWO));
        // ONE reads as LEFT_CLICK and TWO as RIGHT_CLICK.
        Assert.Equal(FingerGesture.LEFT_CLICK, frames.GetGesture(1));
        Assert.Equal(FingerGesture.RIGHT_CLICK, frames.GetGesture(2));
        Assert.Equal(1, frames.FirstKey());
        Assert.Equal(2, frames.KeyAt(2));
        // -1 stands for "no such key", both here and from FirstKey on an empty frame.
        Assert.Equal(-1, frames.KeyAt(3));
        Assert.True(frames.HasKey(2));
        Assert.False(frames.HasKey(3));

        Show();
        Assert.Equal(-1, frames.FirstKey());
    }

    [Fact]
    public void B_HotkeysFireOnceWhenAClickBegins()
    {
        List<ApplicationHost.HotkeyCommand> calls = new List<ApplicationHost.HotkeyCommand>();
        Show(Frames.ONE);
        // This first check runs with no handler set, so it fires nothing and only records the ONE.
        ApplicationHost.Instance.CheckClickGesture(null, null);

        ApplicationHost.Instance.SetHotkeyHandler(calls.Add);
        // PALM ends the click; the first ONE then fires LEFTCONTROL, the repeated ONE fires
        // nothing, TWO fires RIGHTCONTROL, and FIST fires nothing.
        foreach (int[] pose in new[] { Frames.PALM, Frames.ONE, Frames.ONE, Frames.TWO, Frames.FIST })
        {
            Show(pose);
            ApplicationHost.Instance.CheckClickGesture(null, null);
        }
        Assert.Equal(new[] { ApplicationHost.HotkeyCommand.LEFTCONTROL, ApplicationHost.HotkeyCommand.RIGHTCONTROL }, calls.ToArray());
    }

    [Fact]
    public void C_MoveCursorPutsThePointerThere()
    {
        MouseController.MoveCursor(new PointF(100.4f, 200.6f));
        // The coordinates are rounded: 100.4 gives 100 and 200.6 gives 201.
        Assert.Equal(new Point(100, 201), Cursor.Position);
        MouseController.StopCursor();
        Assert.Equal(new Point(100, 201), Cursor.Position);
    }
}

public class ByName : ITestCaseOrderer
{
    public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
    {
        // Sorting by method name is what makes the A_, B_, C_ prefixes set the run order.
        return testCases.OrderBy(t => t.TestMethod.Method.Name);
    }
}
