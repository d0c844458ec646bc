/*
 * Plays the depth recording through OpenNiSensor and compares each frame with the recorded PNGs,
 * once mirrored and once with mirroring off for a single update. It then checks that
 * HandTracker.Update reads the same frame id and finds hands in it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using OpenNI;
using Xunit;

public class SensorTests
{
    [Fact]
    public void PlaysTheRecordingMirroredUntilMirrorIsTurnedOffAndTheTrackerReadsIt()
    {
        // The sorted file names give the play order; the sensor may start anywhere in the loop, so
        // the first frame is found by searching.
        string[] recording = Directory.GetFiles("../../../stubs/Recording", "*.png").OrderBy(f => f).ToArray();
        OpenNiSensor sensor = OpenNiSensor.GetInstance();
        sensor.Update();
        DepthMetaData first = sensor.GetDepthGenerator().GetMetaData();
        int k = Array.FindIndex(recording, png => Matches(first, png, true));
        Assert.True(k >= 0);

        sensor.Mirror = false;
        sensor.Update();
        sensor.Mirror = true;
        DepthMetaData next = sensor.GetDepthGenerator().GetMetaData();
        Assert.Equal(first.FrameID + 1, next.FrameID);
        // The next frame wraps to the first PNG at the end of the list, and it was taken with
        // mirroring off.
        Assert.True(Matches(next, recording[(k + 1) % recording.Length], false));

        Assert.True(HandTracker.GetInstance().Update());
        Assert.Equal(next.FrameID, HandTracker.GetInstance().GetFrameId());
        Assert.NotEmpty(HandTracker.GetInstance().GetHands());
    }

    static bool Matches(DepthMetaData frame, string png, bool mirrored)
    {
        using (Bitmap bitmap = new Bitmap(png))
        {
            // Every 7th pixel is checked, and a mirrored frame is read from column 639 - x.
            for (int i = 0; i < 640 * 480; i += 7)
            {
                int x = i % 640, y = i / 640;
                // A PNG pixel's blue channel times 16 gives the depth in the frame.
                if (frame[mirrored ? 639 - x : x, y] != bitmap.GetPixel(x, y).B * 16)
                {
                    return false;
                }
            }
        }
        return true;
    }
}
