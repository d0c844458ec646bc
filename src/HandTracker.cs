using System;
using System.Collections.Generic;
using System.Drawing;

using Emgu.CV;
using Emgu.CV.Structure;

using OpenNI;

/// <summary>One tracked hand in one depth frame.</summary>
public sealed class FingerSample
{
    public int Id;
    // Centre in pixels, depth in mm.
    public Point3D position;
    public Rectangle bounds;
    public List<Point> outline = new List<Point>();
}

/// <summary>
/// Finds the hands in the sensor's depth frames: the connected regions within a depth band behind
/// the nearest reading.
/// </summary>
public sealed class HandTracker
{
    static HandTracker _this;

    // Hands lie within this many mm behind the nearest reading.
    private readonly int DEPTH_BAND = 150;
    private readonly int MIN_HAND_AREA = 400;
    private readonly int MM_PER_LEVEL = 16;

    Dictionary<int, FingerSample> hands = new Dictionary<int, FingerSample>();
    // The hand id of each pixel of the depth frame, 0 or -1 for none.
    int[] handOfPixel = new int[0];
    int frameId;
    string idToMerge;

    public DepthMetaData Depth { get; private set; }

    public static HandTracker GetInstance()
    {
        if (_this == null)
        {
            _this = new HandTracker();
        }
        return _this;
    }

    /// <summary>Reads the current depth frame and finds its hands if it is new; false when there is no frame.</summary>
    public bool Update()
    {
        DepthMetaData depth = OpenNiSensor.GetInstance().GetDepthGenerator().GetMetaData();
        if (depth == null)
        {
            return false;
        }
        if (depth.FrameID != frameId)
        {
            FindHands(depth);
        }
        return true;
    }

    public void FindHands(DepthMetaData depth)
    {
        int width = depth.XRes, height = depth.YRes;
        int nearest, farthest;
        DepthRange(depth, out nearest, out farthest);

        Dictionary<int, FingerSample> found = new Dictionary<int, FingerSample>();
        int[] labels = new int[width * height];
        Queue<int> queue = new Queue<int>();
        List<int> region = new List<int>();
        for (int start = 0; start < labels.Length; start++)
        {
            if (labels[start] != 0 || !InBand(depth, start, nearest))
            {
                continue;
            }
            // Flood the region; -1 marks pixels taken by a region too small to be a hand.
            region.Clear();
            labels[start] = -1;
            queue.Enqueue(start);
            while (queue.Count > 0)
            {
                int p = queue.Dequeue();
                region.Add(p);
                int x = p % width, y = p / width;
                foreach (int n in new[] { x > 0 ? p - 1 : -1, x < width - 1 ? p + 1 : -1, y > 0 ? p - width : -1, y < height - 1 ? p + width : -1 })
                {
                    if (n >= 0 && labels[n] == 0 && InBand(depth, n, nearest))
                    {
                        labels[n] = -1;
                        queue.Enqueue(n);
                    }
                }
            }
            if (region.Count >= MIN_HAND_AREA)
            {
                FingerSample hand = new FingerSample();
                hand.Id = found.Count + 1;
                region.ForEach(p => labels[p] = hand.Id);
                found.Add(hand.Id, Measure(hand, region, labels, depth));
            }
        }
        // Swap in the finished frame at once, so that readers never see a half-built one.
        lock (this)
        {
            Depth = depth;
            handOfPixel = labels;
            hands = found;
            frameId = depth.FrameID;
            idToMerge = DateTime.Now.ToString("yyyyMMdd_HHmmss_") + frameId;
        }
    }

    /// <summary>The nearest and the farthest reading of the frame.</summary>
    static void DepthRange(DepthMetaData depth, out int near, out int far)
    {
        near = int.MaxValue;
        far = 0;
        for (int i = 0; i < depth.XRes * depth.YRes; i++)
        {
            int d = depth[i % depth.XRes, i / depth.XRes];
            if (d > 0)
            {
                near = Math.Min(near, d);
                far = Math.Max(far, d);
            }
        }
    }

    bool InBand(DepthMetaData depth, int p, int nearest)
    {
        int d = depth[p % depth.XRes, p / depth.XRes];
        return d > 0 && d <= nearest + DEPTH_BAND;
    }

    /// <summary>
    /// The hand's bounds, outline (its pixels with a neighbour outside it), mean depth and centre:
    /// the palm's, the pixel farthest from the outline.
    /// </summary>
    FingerSample Measure(FingerSample hand, List<int> region, int[] labels, DepthMetaData depth)
    {
        int width = depth.XRes;
        long sumZ = 0;
        int left = width, top = depth.YRes, right = 0, bottom = 0;
        foreach (int p in region)
        {
            int x = p % width, y = p / width;
            sumZ += depth[x, y];
            left = Math.Min(left, x); right = Math.Max(right, x);
            top = Math.Min(top, y); bottom = Math.Max(bottom, y);
            if (x == 0 || y == 0 || x == width - 1 || y == depth.YRes - 1 ||
                labels[p - 1] != hand.Id || labels[p + 1] != hand.Id || labels[p - width] != hand.Id || labels[p + width] != hand.Id)
            {
                hand.outline.Add(new Point(x, y));
            }
        }
        hand.bounds = Rectangle.FromLTRB(left, top, right + 1, bottom + 1);

        // City-block distance to the outside, in two passes over the bounds; past them is outside.
        int w = hand.bounds.Width, h = hand.bounds.Height;
        int[] distance = new int[w * h];
        region.ForEach(p => distance[(p / width - top) * w + p % width - left] = int.MaxValue / 2);
        for (int q = 0; q < w * h; q++)
        {
            distance[q] = Math.Min(distance[q], Math.Min(q % w > 0 ? distance[q - 1] : 0, q >= w ? distance[q - w] : 0) + 1);
        }
        int centre = 0;
        for (int q = w * h - 1; q >= 0; q--)
        {
            distance[q] = Math.Min(distance[q], Math.Min(q % w < w - 1 ? distance[q + 1] : 0, q < w * (h - 1) ? distance[q + w] : 0) + 1);
            centre = distance[q] >= distance[centre] ? q : centre;
        }
        hand.position = new Point3D(left + centre % w, top + centre / w, sumZ / region.Count);
        return hand;
    }

    public int GetFrameId()
    {
        return frameId;
    }

    public Dictionary<int, FingerSample> GetHands()
    {
        return hands;
    }

    public FingerSample GetRawHand(int id)
    {
        FingerSample hand;
        hands.TryGetValue(id, out hand);
        return hand;
    }

    /// <summary>The name that one exported sample's files share, the same within one frame.</summary>
    public string IdToMerge()
    {
        return idToMerge;
    }

    /// <summary>
    /// The frame as an 8-bit grey image: normalise stretches the frame's depth range over 0-255
    /// (else MM_PER_LEVEL mm a level), invert makes near bright, handsOnly blanks all but the hands.
    /// </summary>
    public Image<Gray, byte> CreateDepthMap(DepthMetaData depth, bool normalise, bool invert, bool handsOnly)
    {
        int near = 0, far = 0;
        if (normalise)
        {
            DepthRange(depth, out near, out far);
        }
        Image<Gray, byte> map = new Image<Gray, byte>(depth.XRes, depth.YRes);
        for (int y = 0; y < depth.YRes; y++)
        {
            for (int x = 0; x < depth.XRes; x++)
            {
                int d = depth[x, y];
                if (d == 0 || (handsOnly && handOfPixel[y * depth.XRes + x] <= 0))
                {
                    continue;
                }
                int level = Math.Min(255, normalise ? (d - near) * 255 / Math.Max(1, far - near) : d / MM_PER_LEVEL);
                map.Data[y, x, 0] = (byte)(invert ? 255 - level : level);
            }
        }
        return map;
    }

    /// <summary>The hand's bounds cut from the depth map and scaled to 128x128.</summary>
    public Image<Gray, byte> RectifyImage(int id, bool normalise, bool invert, bool handsOnly)
    {
        Rectangle bounds = hands[id].bounds;
        Image<Gray, byte> map = CreateDepthMap(Depth, normalise, invert, handsOnly);
        Image<Gray, byte> rectified = new Image<Gray, byte>(128, 128);
        for (int y = 0; y < 128; y++)
        {
            for (int x = 0; x < 128; x++)
            {
                rectified.Data[y, x, 0] = map.Data[bounds.Top + y * bounds.Height / 128, bounds.Left + x * bounds.Width / 128, 0];
            }
        }
        return rectified;
    }
}
