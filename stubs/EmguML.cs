// Stand-in for Emgu CV 2.x's SVM (Emgu.CV.ML); the work is handed on to libsvm (Debian's libsvm3).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Emgu.CV.Structure;

namespace Emgu.CV.ML.MlEnum
{
    // The values are libsvm's.
    public enum SVM_TYPE { C_SVC = 0 }

    public enum SVM_KERNEL_TYPE { RBF = 2 }
}

namespace Emgu.CV.ML
{
    public struct MCvSVMParams
    {
        public MlEnum.SVM_TYPE SVMType;
        public MlEnum.SVM_KERNEL_TYPE KernelType;
        public double C, Gamma;
        public MCvTermCriteria TermCrit;
    }

    public class SVMParams
    {
        MCvSVMParams parameters;

        public MlEnum.SVM_KERNEL_TYPE KernelType { get { return parameters.KernelType; } set { parameters.KernelType = value; } }
        public MlEnum.SVM_TYPE SVMType { get { return parameters.SVMType; } set { parameters.SVMType = value; } }
        public double C { get { return parameters.C; } set { parameters.C = value; } }
        public double Gamma { get { return parameters.Gamma; } set { parameters.Gamma = value; } }
        public MCvTermCriteria TermCrit { get { return parameters.TermCrit; } set { parameters.TermCrit = value; } }
        public MCvSVMParams MCvSVMParams { get { return parameters; } }
    }

    public class SVM : IDisposable
    {
        const string LIBSVM = "libsvm.so.3";

        [StructLayout(LayoutKind.Sequential)]
        struct svm_parameter
        {
            public int svm_type, kernel_type, degree;
            public double gamma, coef0, cache_size, eps, C;
            public int nr_weight;
            public IntPtr weight_label, weight;
            public double nu, p;
            public int shrinking, probability;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct svm_problem
        {
            public int l;
            public IntPtr y, x;
        }

        delegate void PrintFunction(string text);

        [DllImport(LIBSVM)] static extern IntPtr svm_train(ref svm_problem problem, ref svm_parameter parameter);
        [DllImport(LIBSVM)] static extern void svm_cross_validation(ref svm_problem problem, ref svm_parameter parameter, int folds, double[] target);
        [DllImport(LIBSVM)] static extern double svm_predict(IntPtr model, IntPtr nodes);
        [DllImport(LIBSVM)] static extern int svm_save_model(string fileName, IntPtr model);
        [DllImport(LIBSVM)] static extern IntPtr svm_load_model(string fileName);
        [DllImport(LIBSVM)] static extern void svm_free_and_destroy_model(ref IntPtr model);
        [DllImport(LIBSVM)] static extern void svm_set_print_string_function(PrintFunction print);

        static readonly PrintFunction Quiet = text => { };
        // Factors tried on the given C and gamma, the given values first so that a tie keeps them.
        static readonly double[] Grid = { 1, 0.1, 10 };

        IntPtr model;
        // A trained model points into the training nodes, so they live as long as it does.
        readonly List<IntPtr> memory = new List<IntPtr>();

        static SVM()
        {
            svm_set_print_string_function(Quiet);
        }

        /// <summary>Picks C and gamma by k-fold cross-validation over a grid around the given values, then trains.</summary>
        public bool TrainAuto(Matrix<float> trainData, Matrix<float> responses, Matrix<byte> varIdx, Matrix<byte> sampleIdx, MCvSVMParams parameters, int kFold)
        {
            Dispose();
            double[] labels = new double[trainData.Rows];
            IntPtr[] rows = new IntPtr[trainData.Rows];
            for (int r = 0; r < rows.Length; r++)
            {
                labels[r] = responses.Data[r, 0];
                rows[r] = Nodes(trainData.Data, r);
                memory.Add(rows[r]);
            }
            svm_problem problem = new svm_problem { l = rows.Length, y = Copy(labels), x = Marshal.AllocHGlobal(IntPtr.Size * rows.Length) };
            memory.Add(problem.y);
            memory.Add(problem.x);
            Marshal.Copy(rows, 0, problem.x, rows.Length);

            svm_parameter parameter = new svm_parameter
            {
                svm_type = (int)parameters.SVMType, kernel_type = (int)parameters.KernelType,
                eps = parameters.TermCrit.Epsilon, cache_size = 100, shrinking = 1
            };
            double[] target = new double[rows.Length];
            int best = -1;
            double bestC = parameters.C, bestGamma = parameters.Gamma;
            foreach (double c in Grid)
            {
                foreach (double g in Grid)
                {
                    parameter.C = parameters.C * c;
                    parameter.gamma = parameters.Gamma * g;
                    svm_cross_validation(ref problem, ref parameter, kFold, target);
                    int correct = 0;
                    for (int r = 0; r < rows.Length; r++)
                    {
                        correct += target[r] == labels[r] ? 1 : 0;
                    }
                    if (correct > best)
                    {
                        best = correct; bestC = parameter.C; bestGamma = parameter.gamma;
                    }
                }
            }
            parameter.C = bestC;
            parameter.gamma = bestGamma;
            model = svm_train(ref problem, ref parameter);
            return model != IntPtr.Zero;
        }

        public float Predict(Matrix<float> sample)
        {
            IntPtr nodes = Nodes(sample.Data, 0);
            try { return (float)svm_predict(model, nodes); }
            finally { Marshal.FreeHGlobal(nodes); }
        }

        public void Save(string fileName)
        {
            svm_save_model(fileName, model);
        }

        public void Load(string fileName)
        {
            Dispose();
            model = svm_load_model(fileName);
        }

        public void Dispose()
        {
            if (model != IntPtr.Zero)
            {
                svm_free_and_destroy_model(ref model);
            }
            memory.ForEach(Marshal.FreeHGlobal);
            memory.Clear();
        }

        static IntPtr Copy(double[] values)
        {
            IntPtr copy = Marshal.AllocHGlobal(sizeof(double) * values.Length);
            Marshal.Copy(values, 0, copy, values.Length);
            return copy;
        }

        /// <summary>One row as libsvm's nodes {int index; double value}, 1-based, ended by index -1.</summary>
        static IntPtr Nodes(float[,] data, int row)
        {
            int cols = data.GetLength(1);
            IntPtr nodes = Marshal.AllocHGlobal(16 * (cols + 1));
            for (int c = 0; c <= cols; c++)
            {
                Marshal.WriteInt32(nodes, 16 * c, c < cols ? c + 1 : -1);
                Marshal.WriteInt64(nodes, 16 * c + 8, BitConverter.DoubleToInt64Bits(c < cols ? data[row, c] : 0));
            }
            return nodes;
        }
    }
}
