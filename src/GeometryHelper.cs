using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using OpenNI;

public sealed class GeometryHelper
{
    #region Math
    /// <summary>
    /// return the Eucidean distance between two points
    /// </summary>
    /// <param name="x1">P1 X</param>
    /// <param name="y1">P1 Y</param>
    /// <param name="x2">P2 X</param>
    /// <param name="y2">P2 Y</param>
    /// <returns>return the Eucidean distance between two points</returns>
    public static double Distance(float x1, float y1, float x2, float y2)
    { 
        return Math.Sqrt(Math.Pow(x1 - x2, 2) + Math.Pow(y1 - y2, 2));
    }

    /// <summary>
    /// overload function
    /// </summary>
    public static double Distance(Point P1, Point P2)
    {
        return Math.Sqrt( Math.Pow(P1.X - P2.X, 2) + Math.Pow(P1.Y - P2.Y, 2) );
    }

    public static Point Midpoint(Point P1, Point P2) { 
        // Integer division truncates toward zero, e.g. (1,1) and (2,4) give (1,2).
        return new Point( (P1.X+P2.X)/2, (P1.Y+P2.Y)/2 ); 
    }

    /// <summary>calculate the centoriod of many points</summary>
    public static Point Centroid(IList<Point> pts)
    {
        // An empty list gives (0,0), not an error.
        Point centroid = new Point(0, 0);
        if (pts.Count > 0)
        {
            for (int i = 0; i < pts.Count; i++)
            {
                Point P = pts[i];
                centroid.X += P.X;
                centroid.Y += P.Y;
            }
            // Integer division truncates the average; a large list of large coordinates could
            // overflow the int sums.
            centroid.X /= pts.Count;
            centroid.Y /= pts.Count;
        }
        return centroid;
    }

    public static Point NearestPoint(Point P, IEnumerable<Point> targetPts)
    {
        List<Point> lPts = targetPts.ToList();
        // An empty target list gives index -1, which throws here.
        return lPts[ NearestIndex(P, lPts) ];
    }

    // return the index
    public static int NearestIndex(Point P, IList<Point> targetPts)
    {
        //-1: not found, others returned is the Index of found
        int idx = 0;
        int foundIdx = -1;
        double curDist = double.MaxValue;
        foreach (Point pt in targetPts)
        {
            double dist = GeometryHelper.Distance(pt.X, pt.Y, P.X, P.Y);
            // Strict less-than keeps the first of several equally near points.
            if (dist < curDist)
            {
                foundIdx = idx;
                curDist = dist;
            }
            idx++;
        }
        return foundIdx;
    }

    /// <summary>
    /// return the vector from P1 to P0: V1 = (P1-P0)
    /// </summary>
    public static Point Subtract(Point P1, Point P0)
    { 
        // Coordinates are plain int subtraction with no overflow check.
        return new Point(P1.X - P0.X, P1.Y - P0.Y);
    }

    /// <summary>
    /// return the sum of two vector: V3 = (V1+V2)
    /// </summary>
    public static Point Add(Point P1, Point P2) { 
        return new Point( P1.X+P2.X, P1.Y+P2.Y );
    }

    #endregion Math
}
