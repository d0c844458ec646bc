using System;
using OpenNI;

/// <summary>Made depth frames: a wall at 2400 mm and hands at 800 mm, as in the stand-in's recording.</summary>
static class Frames
{
    public static readonly int[] PALM = { -165, -125, -90, -55, -15 }, FIST = { }, ONE = { -90 }, TWO = { -110, -70 };

    /// <summary>A palm disc at (cx, cy) with a finger bar at each angle (degrees, y down).</summary>
    public static ushort[] Hand(ushort[] depth, int cx, int cy, int[] fingers)
    {
        for (int i = 0; i < depth.Length; i++)
        {
            int dx = i % 640 - cx, dy = i / 640 - cy;
            bool inside = dx * dx + dy * dy <= 45 * 45;
            foreach (int a in fingers)
            {
                double ux = Math.Cos(a * Math.PI / 180), uy = Math.Sin(a * Math.PI / 180), t = dx * ux + dy * uy;
                inside |= t >= 0 && t <= 85 && Math.Abs(dy * ux - dx * uy) <= 7;
            }
            depth[i] = inside ? (ushort)800 : depth[i];
        }
        return depth;
    }

    public static ushort[] Wall()
    {
        ushort[] depth = new ushort[640 * 480];
        for (int i = 0; i < depth.Length; i++)
        {
            depth[i] = 2400;
        }
        return depth;
    }

    public static DepthMetaData Frame(int frameId, ushort[] depth)
    {
        return new DepthMetaData(640, 480, frameId, depth);
    }
}
