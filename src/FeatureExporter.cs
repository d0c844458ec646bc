/*
 * Resample stretches or shrinks a float array to a new length by linear interpolation, and AngleOf
 * turns a point's direction into degrees. ExportClassification takes the first tracked hand from
 * HandTracker and gets its descriptors from Engine. It writes them as text and saves the current
 * depth map as a JPEG under a relative Data folder, naming both files with HandTracker's
 * IdToMerge.
 */
using System;
using System.Drawing;

using System.Linq;

using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.CvEnum;
using Emgu.CV.UI;
using System.IO;

using OpenNI;

public sealed class FeatureExporter
{
    public static float[] Resample(float[] vect, int dim)
    {
        float[] nVect = new float[dim];
        for (int i = 0; i < dim; i++) 
        {
            // The endpoints map exactly, with i=0 giving 0 and i=dim-1 giving vect.Length-1; for
            // length 5 and dim 4, i=1 gives idx 4/3≈1.33, so left=1, right=2 and weigh≈0.33.
            float idx = (float)(i * (vect.Length - 1))/(dim - 1);
            int left = (int)Math.Floor(idx);
            int right = (int)Math.Ceiling(idx);
            // When idx is a whole number, left equals right and the weight has no effect.
            float weigh = idx - left;
            nVect[i] = ((vect[right] - vect[left])*weigh) + vect[left];
        }
        return nVect;
    }

    //[0,360]
    public static float AngleOf(Point P) 
    {
        float degrees = (float)Math.Atan2(P.Y, P.X) * 57.29578f;//180/pi
        // Atan2 returns (-180,180], so negatives are shifted into [0,360); Point(0,-1) gives -90,
        // which becomes 270.
        if (degrees < 0) 
        {
            degrees += 360.0f;
        }
        return degrees;
    }

    public static void ExportClassification()
    {
        string descriptorsStr = string.Empty;

        // Uses the first tracked hand; with no hand tracked there is nothing to export.
        if (HandTracker.GetInstance().GetHands().Count == 0)
        {
            return;
        }
        // Uses the first key the hand collection enumerates.
        int handID = HandTracker.GetInstance().GetHands().Keys.ToArray()[0];
        FingerSample hand = HandTracker.GetInstance().GetHands()[handID];

        FingerClassificationData fd = Engine.GetClassificationData(hand);
        float[] descriptorsToClassify = fd.DescriptorsToClassify();

        for (int i = 0; i < descriptorsToClassify.Length; i++) 
        {
            // Each value gets a space and a CRLF, so the file holds one value per line with a
            // trailing space.
            descriptorsStr = descriptorsStr + descriptorsToClassify[i];
            descriptorsStr = descriptorsStr + " ";
            descriptorsStr = descriptorsStr + "\r\n";
        }

        // The text file and the depth-map image share the IdToMerge base name, so each pair can be
        // matched.
        System.IO.File.WriteAllText(@"..\..\..\Data\" + HandTracker.GetInstance().IdToMerge() + ".txt", descriptorsStr);
        Image<Gray, byte> dm = HandTracker.GetInstance().CreateDepthMap(FrameProvider.Instance().DepthImg(), true, true, true);
        dm.Save(@"..\..\..\Data\" + HandTracker.GetInstance().IdToMerge() + ".jpg");
        Console.WriteLine(@"..\..\..\Data\" + HandTracker.GetInstance().IdToMerge() + ".txt");
    }
}
