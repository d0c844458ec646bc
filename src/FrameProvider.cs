/*
 * Keeps one shared instance that polls a hand tracker and, on each new frame, runs the gesture
 * engine over every tracked hand and stores each result under that hand's id. Refresh should run
 * before gestures are read, since those come from the map it fills. Keys, hands and depth are read
 * straight from the tracker on each call.
 */
using System;
using System.Linq;
using WinectGesture;

public sealed class FrameProvider
{
    static FrameProvider _me;

    int lastFrameId = 0;
    HandTracker handTracker;
    Engine gestureReader;
    GestureMap gestureHolder = new GestureMap();

    FrameProvider()
    {
        this.handTracker = HandTracker.GetInstance();
        this.gestureReader = Engine.Instance;
    }

    /// <summary>
    /// Creates the single instance on the first call and returns that same object afterwards.
    /// </summary>
    public static FrameProvider Instance()
    {
        if (_me == null)
        {
            _me = new FrameProvider();
        }
        return _me;
    }

    public bool Refresh()
    {
        // A frame counts as new only when Update succeeds and the frame id differs from the last
        // one recorded; otherwise Refresh returns false.
        if (handTracker.Update() &&
            this.lastFrameId != handTracker.GetFrameId())
        {
            this.lastFrameId = handTracker.GetFrameId();
            // The frame id is recorded even when the engine is disabled.
            if (!gestureReader.IsEnabled())
            {
                return true;
            }

            foreach(FingerSample hand in handTracker.GetHands().Values)
            {
                var data = gestureReader.GetGesture(Engine.GetDescriptors(hand));
                this.gestureHolder.SetGesture(hand.Id, data);
            }
            return true;
        }
        return false;
    }

    public int FirstKey()
    {
        lock (this)
        {
            if (handTracker.GetHands().Count == 0)
            {
                return -1;
            }

            return KeyAt(1);
        }
    }

    public int KeyAt(int position)
    {
        // Positions are one-based: with two hands, KeyAt(1) returns the first id and KeyAt(3)
        // returns -1.
        if (Keys().Length < position)
        {
            return -1;
        }

        return Keys()[position - 1];
    }

    public int[] Keys()
    {
        return handTracker.GetHands().Keys.ToArray<int>();
    }

    public bool HasKey(int id)
    {
        return handTracker.GetHands().ContainsKey(id);
    }

    public OpenNI.DepthMetaData DepthImg()
    {
        return handTracker.Depth;
    }

    public FingerGesture GetGesture(int id)
    {
        return this.gestureHolder.GetGesture(id);
    }
}
