/*
 * Checks the gesture pipeline one piece at a time. Hands drawn by Frames are found by HandTracker
 * and turned into descriptors by Engine, small helpers are checked against worked numbers, and the
 * SVM and the training-set container are written to temporary files and read back. Tests that read
 * hands call FindHands first, because the tracker keeps its last frame between calls.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

public class GestureTests
{
    [Fact]
    public void DescriptorCountsTheFingersAndNormalisesTheBins()
    {
        // Each pose is drawn alone at (300, 250) on the wall frame, so exactly one hand is
        // expected, and it is read back as id 1.
        foreach (int[] pose in new[] { Frames.FIST, Frames.ONE, Frames.TWO, Frames.PALM })
        {
            HandTracker.GetInstance().FindHands(Frames.Frame(5, Frames.Hand(Frames.Wall(), 300, 250, pose)));
            FingerClassificationData data = Engine.GetClassificationData(HandTracker.GetInstance().GetRawHand(1));
            // The count must equal the number of finger bars drawn, from 0 for FIST up to 5 for
            // PALM.
            Assert.Equal(pose.Length, data.numFingers);
            // The bins must lie in [0, 1] and at least one must be exactly 1, which holds when
            // they are scaled so that the largest bin becomes 1.
            Assert.All(data.NormalisedHistogramBins, b => Assert.InRange(b, 0f, 1f));
            Assert.Contains(1f, data.NormalisedHistogramBins);
            // A descriptor built from a live hand carries no label, so its gesture stays NULL.
            Assert.Equal(FingerGesture.NULL, data.FingerGesture);
        }
    }

    [Fact]
    public void ResampleReachesBothEndsAndAngleOfCoversTheQuadrants()
    {
        float[] values = Enumerable.Range(0, 11).Select(i => (float)i).ToArray();
        // Worked example: 11 values 0..10 resampled to 5 points give 0, 2.5, 5, 7.5, 10, so both
        // ends are kept and the points between them are interpolated.
        Assert.Equal(new[] { 0f, 2.5f, 5f, 7.5f, 10f }, FeatureExporter.Resample(values, 5));
        // Angles are in degrees, counted from +x toward +y.
        Assert.Equal(new[] { 0f, 90f, 180f, 270f }, new[] { new Point(1, 0), new Point(0, 1), new Point(-1, 0), new Point(0, -1) }.Select(p => FeatureExporter.AngleOf(p)));
        // (1, -1) gives 315 and not -45, so angles fall in [0, 360); the comparison is to 3
        // decimal places.
        Assert.Equal(315f, FeatureExporter.AngleOf(new Point(1, -1)), 3);
    }

    [Fact]
    public void GeometryRulesOfTheDescriptor()
    {
        // A 3-4-5 triangle: dx is 3 and dy is 4.
        Assert.Equal(5.0, GeometryHelper.Distance(new Point(1, 1), new Point(4, 5)));
        Assert.Equal(5.0, GeometryHelper.Distance(1, 1, 4, 5));
        // The result is the first point minus the second: (1 - 4, 5 - 1).
        Assert.Equal(new Point(-3, 4), GeometryHelper.Subtract(new Point(1, 5), new Point(4, 1)));
    }

    [Fact]
    public void SvmPredictsBothClassesBeforeAndAfterSaveAndLoad()
    {
        SvmClassifier svm = new SvmClassifier();
        // Two clusters, one near the origin labelled 3 and one near (1, 1) labelled 7.
        Assert.True(svm.Train(new float[,] { { 0, 0 }, { 0.1f, 0 }, { 0, 0.1f }, { 1, 1 }, { 0.9f, 1 }, { 1, 0.9f } }, new int[,] { { 3 }, { 3 }, { 3 }, { 7 }, { 7 }, { 7 } }));
        Assert.Equal(3, svm.Predict(new float[,] { { 0.05f, 0.05f } }));
        Assert.Equal(7, svm.Predict(new float[,] { { 0.95f, 0.95f } }));

        string file = Path.GetTempFileName();
        svm.Save(file);
        // Load is called on the same object after Dispose, so the loaded model has to be usable
        // from that instance.
        svm.Dispose();
        svm.Load(file);
        File.Delete(file);
        Assert.Equal(3, svm.Predict(new float[,] { { 0.05f, 0.05f } }));
        Assert.Equal(7, svm.Predict(new float[,] { { 0.95f, 0.95f } }));
    }

    [Fact]
    public void TrainingSetSurvivesSaveAndLoad()
    {
        FingerClassificationDataContainer saved = new FingerClassificationDataContainer();
        saved.AddToList(new FingerClassificationData { FingerGesture = FingerGesture.PALM, NormalisedHistogramBins = new[] { 0.5f, 1f }, numFingers = 5 });
        string file = Path.GetTempFileName();
        saved.Save(file);
        FingerClassificationDataContainer loaded = new FingerClassificationDataContainer();
        loaded.Load(file);
        File.Delete(file);
        Assert.Equal(FingerGesture.PALM, loaded[0].FingerGesture);
        // Two bins give three values: the two bins as saved, then a 1 for this entry with
        // numFingers 5.
        Assert.Equal(new[] { 0.5f, 1f, 1f }, loaded[0].DescriptorsToClassify());
    }
}
