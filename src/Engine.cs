using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Linq;

namespace WinectGesture
{
    /// <summary>The gesture last read for each hand id.</summary>
    public sealed class GestureMap
    {
        readonly Dictionary<int, FingerGesture> gestures = new Dictionary<int, FingerGesture>();

        public void SetGesture(int id, FingerGesture gesture)
        {
            lock (gestures)
            {
                gestures[id] = gesture;
            }
        }

        public FingerGesture GetGesture(int id)
        {
            lock (gestures)
            {
                FingerGesture gesture;
                return gestures.TryGetValue(id, out gesture) ? gesture : FingerGesture.NULL;
            }
        }
    }
}

public abstract class ClassifierBase
{
    public abstract bool Train(float[,] matCompuDescriptor, int[,] matCompuResponse);
    public abstract int Predict(float[,] matCompuDescriptor);
    public abstract void Dispose();
    public abstract void Save(string fileName);
    public abstract void Load(string fileName);
}

/// <summary>
/// Reads finger gestures: a hand's outline becomes a descriptor, which an SVM trained on the
/// training set classifies.
/// </summary>
public sealed class Engine
{
    public static readonly Engine Instance = new Engine();

    private static readonly int HISTOGRAM_BINS = 32;
    // A finger reaches this many times the profile's smallest distance from the centre.
    private static readonly float FINGER_REACH = 1.4f;
    private readonly string TRAINING_FILE = @"..\..\..\Data\Training.xml";

    ClassifierBase classifier;
    bool enabled;

    Engine()
    {
        if (!File.Exists(TRAINING_FILE))
        {
            return;
        }
        FingerClassificationDataContainer trainingSet = new FingerClassificationDataContainer();
        trainingSet.Load(TRAINING_FILE);
        List<FingerClassificationData> samples = trainingSet.FingerClassificationDataList;
        float[,] descriptors = new float[samples.Count, samples[0].DescriptorsToClassify().Length];
        int[,] labels = new int[samples.Count, 1];
        for (int i = 0; i < samples.Count; i++)
        {
            float[] descriptor = samples[i].DescriptorsToClassify();
            for (int j = 0; j < descriptor.Length; j++)
            {
                descriptors[i, j] = descriptor[j];
            }
            labels[i, 0] = (int)samples[i].FingerGesture;
        }
        classifier = new SvmClassifier();
        classifier.Train(descriptors, labels);
    }

    public void StartGestureReading()
    {
        enabled = true;
    }

    public bool IsEnabled()
    {
        return enabled;
    }

    public FingerGesture GetGesture(float[] descriptor)
    {
        if (classifier == null)
        {
            return FingerGesture.NULL;
        }
        float[,] query = new float[1, descriptor.Length];
        for (int j = 0; j < descriptor.Length; j++)
        {
            query[0, j] = descriptor[j];
        }
        return (FingerGesture)classifier.Predict(query);
    }

    public static float[] GetDescriptors(FingerSample hand)
    {
        return GetClassificationData(hand).DescriptorsToClassify();
    }

    /// <summary>
    /// The hand's descriptor: the distances from its centre to its outline in order of angle,
    /// resampled and divided by the largest, and the number of fingers that stick out of the palm.
    /// </summary>
    public static FingerClassificationData GetClassificationData(FingerSample hand)
    {
        Point centre = new Point((int)hand.position.X, (int)hand.position.Y);
        float[] distances = hand.outline
            .OrderBy(p => FeatureExporter.AngleOf(GeometryHelper.Subtract(p, centre)))
            .Select(p => (float)GeometryHelper.Distance(p, centre))
            .ToArray();
        float[] bins = FeatureExporter.Resample(distances, HISTOGRAM_BINS);
        float largest = bins.Max();

        FingerClassificationData data = new FingerClassificationData();
        data.NormalisedHistogramBins = bins.Select(b => b / largest).ToArray();
        // Count the stretches past the reach, wrapping round: each starts after a bin below it.
        float reach = data.NormalisedHistogramBins.Min() * FINGER_REACH;
        for (int i = 0; i < HISTOGRAM_BINS; i++)
        {
            if (data.NormalisedHistogramBins[i] > reach && data.NormalisedHistogramBins[(i + HISTOGRAM_BINS - 1) % HISTOGRAM_BINS] <= reach)
            {
                data.numFingers++;
            }
        }
        return data;
    }
}
