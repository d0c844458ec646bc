using System;
using System.Text;

using Emgu.CV;
using Emgu.CV.ML;

/// <summary>
/// Machine Learning
/// The type of SVM formulation.
//  C_SVC -- C support vector classification
//  NU_SVC -- nu support vector classification
//  ONE_CLASS -- one class support vector machine, you should set one class label
//  EPS_SVR -- epsilon support vector regression
//  NU_SVR -- nu support vector regression
/// </summary>
public sealed class SvmClassifier : ClassifierBase
{
    SVM m_svm = new SVM();
    SVMParams m_svmParams = new SVMParams();

    public SvmClassifier() : base()
    {
        // Radial basis kernel with C-style classification; C and Gamma below are fixed here, and
        // TrainAuto may search around them.
        m_svmParams.KernelType = Emgu.CV.ML.MlEnum.SVM_KERNEL_TYPE.RBF;
        m_svmParams.SVMType = Emgu.CV.ML.MlEnum.SVM_TYPE.C_SVC;
        m_svmParams.C = 30;//penalty factor
        // Stops after 1000 iterations or once the change falls below 0.001, whichever comes first.
        m_svmParams.TermCrit = new Emgu.CV.Structure.MCvTermCriteria(1000, 1.0e-3);//terminate condition
        m_svmParams.Gamma = 4;//for SVM, gamma is parameter of the RBF kernel function of SVM
    }

    public override bool Train(
      float[,] matCompuDescriptor,//descriptors judged as fingers
      int[,] matCompuResponse)//labels
    {
        Matrix<float> training = new Matrix<float>(matCompuDescriptor);
        // Labels are integer class ids, but the SVM takes float responses, so they are converted
        // here and cast back to int in Predict.
        Matrix<float> response = new Matrix<int>(matCompuResponse).Convert<float>();

        //train
        if (m_svm.TrainAuto(training, response, null, null, m_svmParams.MCvSVMParams, 5))
        { 
            return true;
        }
        return false;
    }

    public override int Predict(float[,] matCompuDescriptor)
    {
        using (Matrix<float> query = new Matrix<float>(matCompuDescriptor))
        {
            // The float result is truncated to int, so labels are expected to be whole numbers.
            return (int)m_svm.Predict(query);
        }
    }

    public override void Dispose()
    {
        m_svm.Dispose();
    }

    public override void Save(string fileName)
    {
        m_svm.Save(fileName);
    }

    public override void Load(string fileName)
    {
        m_svm.Load(fileName);
    }
}
