/*
 * Feeds made frames to HandTracker and checks where hands are found, how each depth-map flag
 * changes the grey levels, the size of a rectified hand, and what FeatureExporter writes to disk.
 * The tracker keeps the last frame's state, so every test calls FindHands before it reads
 * anything.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Emgu.CV;
using Emgu.CV.Structure;
using Xunit;

public class HandTrackerTests
{
    readonly HandTracker tracker = HandTracker.GetInstance();

    [Fact]
    public void FindsEachHandWhereItWasDrawn()
    {
        // A ONE hand at (150, 200) and a FIST at (450, 300); ids 1 and 2 go to them in that order.
        tracker.FindHands(Frames.Frame(1, Frames.Hand(Frames.Hand(Frames.Wall(), 150, 200, Frames.ONE), 450, 300, Frames.FIST)));
        Assert.Equal(new[] { 1, 2 }, tracker.GetHands().Keys);
        Assert.Equal(new PointF(150, 200), new PointF(tracker.GetRawHand(1).position.X, tracker.GetRawHand(1).position.Y));
        Assert.Equal(new PointF(450, 300), new PointF(tracker.GetRawHand(2).position.X, tracker.GetRawHand(2).position.Y));
        // Z is the depth the hand was drawn at, 800 mm.
        Assert.Equal(800, tracker.GetRawHand(2).position.Z);
        Assert.Equal(1, tracker.GetFrameId());

        // An all-zero frame has no hands, so both the dictionary and the lookup by the old id come
        // back empty.
        tracker.FindHands(Frames.Frame(2, new ushort[640 * 480]));
        Assert.Empty(tracker.GetHands());
        Assert.Null(tracker.GetRawHand(1));
    }

    [Fact]
    public void DepthMapFlagsAndRectifiedSize()
    {
        tracker.FindHands(Frames.Frame(3, Frames.Hand(Frames.Wall(), 320, 240, Frames.ONE)));
        // With no flags, the depth is divided by 16: 800 gives 50 and 2400 gives 150.
        Assert.Equal(800 / 16, Level(false, false, false, 320, 240));
        Assert.Equal(2400 / 16, Level(false, false, false, 10, 10));
        // Normalising stretches the frame so that the near hand becomes 0 and the far wall becomes
        // 255; invert then turns the hand to 255, and handsOnly blanks the wall to 0.
        Assert.Equal(0, Level(true, false, false, 320, 240));
        Assert.Equal(255, Level(true, false, false, 10, 10));
        Assert.Equal(255, Level(true, true, false, 320, 240));
        Assert.Equal(0, Level(false, false, true, 10, 10));

        Image<Gray, byte> rectified = tracker.RectifyImage(1, false, false, true);
        // The rectified hand is 128 by 128, and the pixel at row 127, column 64 (bottom centre)
        // holds the hand's depth divided by 16.
        Assert.Equal(new Size(128, 128), new Size(rectified.Width, rectified.Height));
        Assert.Equal(800 / 16, rectified.Data[127, 64, 0]);
    }

    byte Level(bool normalise, bool invert, bool handsOnly, int x, int y)
    {
        // Emgu image data is indexed as [row, column, channel], so y comes first.
        return tracker.CreateDepthMap(tracker.Depth, normalise, invert, handsOnly).Data[y, x, 0];
    }

    [Fact]
    public void ExportWritesTheDescriptorsAndTheDepthMap()
    {
        tracker.FindHands(Frames.Frame(4, Frames.Hand(Frames.Wall(), 320, 240, Frames.TWO)));
        FeatureExporter.ExportClassification();
        // Both output files share the base name from IdToMerge, in a Data folder three levels
        // above the working directory.
        string name = "../../../Data/" + tracker.IdToMerge();
        try
        {
            string[] lines = File.ReadAllLines(name + ".txt");
            // Each line of the text file holds one descriptor value followed by a space.
            Assert.Equal(Engine.GetDescriptors(tracker.GetRawHand(1)).Select(v => v + " "), lines);
            using (Bitmap depthMap = new Bitmap(name + ".jpg"))
            {
                Assert.Equal(new Size(640, 480), depthMap.Size);
            }
        }
        finally
        {
            File.Delete(name + ".txt");
            File.Delete(name + ".jpg");
        }

        // After a frame with no hands, the export writes no text file.
        tracker.FindHands(Frames.Frame(5, new ushort[640 * 480]));
        FeatureExporter.ExportClassification();
        Assert.False(File.Exists("../../../Data/" + tracker.IdToMerge() + ".txt"));
    }
}
