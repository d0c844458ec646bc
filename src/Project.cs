/*
 * Stores labelled hand-gesture feature vectors as XML and runs a small always-on-top window that
 * shows tracked hands and drives the mouse pointer. The form subscribes to Application.Idle. Once
 * more than half a second has passed, it starts gesture reading and a background thread. That
 * thread updates the sensor, refreshes frames and moves or stops the cursor depending on the
 * closest hand's gesture. Each idle pass, the UI thread holds the HandTracker instance lock while
 * it shows rectified images and gesture names for the hands at FirstKey and KeyAt(2). The left and
 * right control hotkeys are turned into Home and End keystrokes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Xml.Serialization;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.CvEnum;
using OpenNI;

/// <summary>
/// ZERO starts at 1 because NULL takes 0, the value an unset FingerGesture field holds by default.
/// </summary>
public enum FingerGesture
{
    NULL = 0,
    ZERO = 1,
    ONE = 2,
    TWO = 3, 
    THREE = 4,
    FOUR = 5,
    FIVE = 6,
    SIX = 7,
    SEVEN = 8,
    EIGHT = 9,
    NINE = 10,
    HORN_WITH_THUMB = 11,
    PALM = 12,
    NOT_CLICKING = 13,
    LEFT_DOWN = 14,
    LEFT_CLICK = 15,
    RIGHT_CLICK = 16,
    DOUBLE_CLICK = 17,
    MIDDLE_DOWN = 18,
    TOTAL = 19
}

public struct FingerClassificationData
{

    [XmlAttribute]
    public FingerGesture FingerGesture;

    [XmlAttribute]
    public float[] NormalisedHistogramBins;

    [XmlAttribute]
    public float numFingers;

    /// <summary>
    /// Returns a new array holding the histogram bins followed by one extra slot for numFingers
    /// divided by 5. For example, bins [0.2, 0.5, 0.3] with numFingers 4 give [0.2, 0.5, 0.3, 0.8].
    /// An empty bin array gives a one-element result, and a null bin array throws.
    /// </summary>
    public float[] DescriptorsToClassify()
    {
        float[] ret = new float[NormalisedHistogramBins.Length + 1];
        int i = 0;
        for (; i < NormalisedHistogramBins.Length; i++)
        {
            ret[i] = NormalisedHistogramBins[i];
        }
        // After the loop, i equals the bin count, so this writes the final, extra slot.
        ret[i] = numFingers / 5f;

        return ret;
    }
}

[XmlRoot]
public class FingerClassificationDataContainer
{
    [XmlArray, XmlArrayItem]
    public List<FingerClassificationData> FingerClassificationDataList = new List<FingerClassificationData>();

    public FingerClassificationDataContainer() { }

    public FingerClassificationData this[int index]
    {
        get { return FingerClassificationDataList[index]; }
        set { FingerClassificationDataList[index] = value; }
    }

    public void AddToList(FingerClassificationData classificationData)
    {
        FingerClassificationDataList.Add(classificationData);
    }

    /// <summary>
    /// FileMode.Create truncates an existing file, so a save fully replaces earlier contents.
    /// </summary>
    public void Save(string path)
    {
        var serializer = new XmlSerializer(typeof(FingerClassificationDataContainer));
        using (var stream = new FileStream(path, FileMode.Create))
        { serializer.Serialize(stream, this); }
    }

    /// <summary>
    /// Only the list is taken from the deserialised container and replaces the current one.
    /// FileMode.Open throws if the file does not exist.
    /// </summary>
    public void Load(string path)
    {
        var serializer = new XmlSerializer(typeof(FingerClassificationDataContainer));
        using (var stream = new FileStream(path, FileMode.Open))
        {
            FingerClassificationDataContainer container = serializer.Deserialize(stream) as FingerClassificationDataContainer;
            FingerClassificationDataList = container.FingerClassificationDataList;
        }
    }
}

public sealed class GestureForm : Form
{
    // <------ Controls
    private global::System.ComponentModel.IContainer components;
    private global::Emgu.CV.UI.ImageBox imageBoxDRaw;
    private global::Emgu.CV.UI.ImageBox imageBoxHaar;
    private global::System.Windows.Forms.TextBox textBox1;
    private global::System.Windows.Forms.TextBox textBox2;
    private global::System.Windows.Forms.MenuStrip menuStrip1;
    private global::System.Windows.Forms.ToolStripMenuItem menuItemFile;
    private global::System.Windows.Forms.ToolStripMenuItem menuItemFileNew;
    private global::System.Windows.Forms.ToolStripMenuItem menuItemExit;
    private global::System.Windows.Forms.ToolStripMenuItem menuItemTools;
    private global::System.Windows.Forms.ToolStripMenuItem menuItemToolsHistogramClassification;
    // ------- Controls -------->

    private readonly float DISTANCE_MULTIPLIER = 5f;
    /// <summary>
    /// Set when the form is constructed; processFrameAndUpdateGUI measures the 500 ms start-up
    /// delay from here.
    /// </summary>
    private DateTime initTimerStart = DateTime.Now;

    private Thread pointerThread;
    private int screenHeight;
    private int screenWidth;
    private bool initDone;

    public GestureForm()
    {
        InitializeComponent();
        // Idle handlers run whenever the message queue empties, in subscription order, so the
        // display update runs before CheckClickGesture on each pass.
        Application.Idle += new EventHandler(processFrameAndUpdateGUI);
        Application.Idle += new EventHandler(ApplicationHost.Instance.CheckClickGesture);
    }

    private void processFrameAndUpdateGUI(object sender, EventArgs e)
    {
        if (!initDone)
        {
            TimeSpan ts = DateTime.Now - initTimerStart;
            // initDone keeps Init from running again on later idle passes.
            if (ts.TotalMilliseconds > 500)
            {
                Init();
                initDone = true;
            }
        }

        // The UI thread reads hand state under this lock; MoveMouseToHand's new frames are swapped
        // in under it too (HandTracker.FindHands), so both reads below see the same hands.
        lock (HandTracker.GetInstance())
        {
            // A key greater than 0 means there is a hand to show; otherwise the matching image box
            // and text box are cleared.
            int NPRaw = FrameProvider.Instance().FirstKey();
            int NPHaar = FrameProvider.Instance().KeyAt(2);

            // Show images if required
            if (NPRaw > 0)
            {
                imageBoxDRaw.Image = HandTracker.GetInstance().RectifyImage(FrameProvider.Instance().FirstKey(), false, false, true);
                FingerGesture FingerGestureRaw = FrameProvider.Instance().GetGesture(NPRaw);
                textBox1.Text = FingerGestureRaw.ToString();
            }
            else
            {
                imageBoxDRaw.Image = null;
                textBox1.Text = string.Empty;
            }

            if (NPHaar > 0)
            {
                imageBoxHaar.Image = HandTracker.GetInstance().RectifyImage(FrameProvider.Instance().KeyAt(2), false, false, true);
                FingerGesture FingerGestureHaar = FrameProvider.Instance().GetGesture(NPHaar);
                textBox2.Text = FingerGestureHaar.ToString();
            }
            else
            {
                imageBoxHaar.Image = null;
                textBox2.Text = string.Empty;
            }
        }
    }

    void Init()
    {
        // On a first call there is no live thread, so the hotkey handler is registered. A repeat
        // call while the thread is alive aborts it instead, then starts a new one either way.
        if (pointerThread != null && pointerThread.IsAlive)
        {
            pointerThread.Abort();
        }
        else
        {
            ApplicationHost.Instance.SetHotkeyHandler(new ApplicationHost.HotkeyHandler(OnHotkeyCommand));
        }
        Engine.Instance.StartGestureReading();
        StatusLogger.Instance.Log("STATUS_MESSAGE");
        pointerThread = new Thread(new ThreadStart(MoveMouseToHand));
        // A background thread does not keep the process alive after the form closes.
        pointerThread.IsBackground = true;
        pointerThread.Start();
    }
    void MoveMouseToHand()
    {
        // The screen size is read once, when the thread starts, and is not refreshed inside the
        // loop.
        screenHeight = SystemInformation.PrimaryMonitorSize.Height;
        screenWidth = SystemInformation.PrimaryMonitorSize.Width;

        // The loop has no exit condition; it ends only when Init aborts the thread or the process
        // exits.
        while (true)
        {
            OpenNiSensor.GetInstance().Update();
            FrameProvider.Instance().Refresh();

            int closestHand = FrameProvider.Instance().FirstKey();
            // FirstKey may return -1 when no hand is tracked; the pointer is then left
            // untouched, neither moved nor stopped.
            if (closestHand > -1)
            {
                Point3D pt = HandTracker.GetInstance().GetRawHand(FrameProvider.Instance().FirstKey()).position;
                // Offsets from (320, 240) are scaled by 5 around the screen centre. On a 1920x1080
                // screen, pt (330, 230) gives x = 960 + 10·5 = 1010 and y = 540 − 10·5 = 490.
                PointF cursor_position = new PointF((screenWidth / 2) + (pt.X - 320) * DISTANCE_MULTIPLIER, (screenHeight / 2) + (pt.Y - 240) * DISTANCE_MULTIPLIER);

                FingerSample CurrentHand = HandTracker.GetInstance().GetRawHand(closestHand);
                if (CurrentHand != null)
                {
                    FingerGesture Gesture = FrameProvider.Instance().GetGesture(closestHand);
                    // The cursor follows the hand only while its gesture is LEFT_DOWN; every other
                    // gesture stops it.
                    if (Gesture == FingerGesture.LEFT_DOWN)
                    {
                        MouseController.MoveCursor(cursor_position);
                    }
                    else
                    {
                        MouseController.StopCursor();
                    }
                }
            }
        }
    }

    void OnHotkeyCommand(ApplicationHost.HotkeyCommand opt)
    {
        if (opt == ApplicationHost.HotkeyCommand.LEFTCONTROL)
        {
            // Any exception from SendKeys is discarded, so a failed keystroke does not escape the
            // hotkey handler.
            try { SendKeys.Send("{HOME}"); }
            catch { };
        }
        else if (opt == ApplicationHost.HotkeyCommand.RIGHTCONTROL)
        {
            try { SendKeys.Send("{END}"); }
            catch { };
        }
    }

    /// <summary>
    /// Opens a new, non-modal AboutDialog each time it is clicked and gives it focus.
    /// </summary>
    void newToolStripMenuItem_Click(object sender, EventArgs e)
    {
        AboutDialog aboutForm = new AboutDialog();
        aboutForm.Show();
        aboutForm.Focus();
    }
    void ExitToolStripMenuItem_Click(object sender, EventArgs e)
    {
        this.Close();
    }

    /// <summary>
    /// Also opens a new, non-modal AboutDialog, but without calling Focus.
    /// </summary>
    private void HistogramClassificationWindow(object sender, EventArgs e)
    {
        AboutDialog aboutDialog = new AboutDialog();
        aboutDialog.Show();
    }

    // <------ Windows Form Designer generated code
    protected override void Dispose(bool disposing)
    {
        // Components created by the designer are disposed only on an explicit Dispose, not from a
        // finaliser.
        if (disposing && (components != null))
        { components.Dispose(); }
        base.Dispose(disposing);
    }
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GestureForm));
        imageBoxDRaw = new Emgu.CV.UI.ImageBox();
        imageBoxHaar = new Emgu.CV.UI.ImageBox();
        textBox1 = new System.Windows.Forms.TextBox();
        textBox2 = new System.Windows.Forms.TextBox();
        menuStrip1 = new System.Windows.Forms.MenuStrip();
        menuItemFile = new System.Windows.Forms.ToolStripMenuItem();
        menuItemFileNew = new System.Windows.Forms.ToolStripMenuItem();
        menuItemExit = new System.Windows.Forms.ToolStripMenuItem();
        menuItemTools = new System.Windows.Forms.ToolStripMenuItem();
        menuItemToolsHistogramClassification = new System.Windows.Forms.ToolStripMenuItem();

        ((System.ComponentModel.ISupportInitialize)(imageBoxDRaw)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(imageBoxHaar)).BeginInit();
        this.menuStrip1.SuspendLayout();
        this.SuspendLayout();
        // 
        // imageBoxDRaw
        // 
        this.imageBoxDRaw.FunctionalMode = Emgu.CV.UI.ImageBox.FunctionalModeOption.Minimum;
        this.imageBoxDRaw.Location = new System.Drawing.Point(0, 25);
        this.imageBoxDRaw.Name = "Raw";
        this.imageBoxDRaw.Size = new System.Drawing.Size(128, 128);
        this.imageBoxDRaw.TabIndex = 2;
        this.imageBoxDRaw.TabStop = false;
        // 
        // imageBoxHaar
        // 
        this.imageBoxHaar.FunctionalMode = Emgu.CV.UI.ImageBox.FunctionalModeOption.Minimum;
        this.imageBoxHaar.Location = new System.Drawing.Point(128, 25);
        this.imageBoxHaar.Name = "Haar";
        this.imageBoxHaar.Size = new System.Drawing.Size(128, 128);
        this.imageBoxHaar.TabIndex = 3;
        this.imageBoxHaar.TabStop = false;
        // 
        // textBox1
        // 
        this.textBox1.Location = new System.Drawing.Point(13, 154);
        this.textBox1.Name = "textBox1";
        this.textBox1.ReadOnly = true;
        this.textBox1.Size = new System.Drawing.Size(100, 20);
        this.textBox1.TabIndex = 4;
        this.textBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // textBox2
        // 
        this.textBox2.Location = new System.Drawing.Point(143, 154);
        this.textBox2.Name = "textBox2";
        this.textBox2.ReadOnly = true;
        this.textBox2.Size = new System.Drawing.Size(100, 20);
        this.textBox2.TabIndex = 5;
        this.textBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // menuStrip1
        // 
        this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemFile,
            this.menuItemTools});
        this.menuStrip1.Location = new System.Drawing.Point(0, 0);
        this.menuStrip1.Name = "menuStrip1";
        this.menuStrip1.Size = new System.Drawing.Size(256, 24);
        this.menuStrip1.TabIndex = 6;
        this.menuStrip1.Text = "menuStrip1";
        // 
        // menuItemFile
        // 
        this.menuItemFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemFileNew,
            this.menuItemExit});
        this.menuItemFile.Name = "menuItemFile";
        this.menuItemFile.Size = new System.Drawing.Size(37, 20);
        this.menuItemFile.Text = "File";
        // 
        // menuItemFileNew
        // 
        this.menuItemFileNew.Name = "menuItemFileNew";
        this.menuItemFileNew.Size = new System.Drawing.Size(116, 22);
        this.menuItemFileNew.Text = "New...";
        this.menuItemFileNew.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
        // 
        // menuItemExit
        // 
        this.menuItemExit.Name = "menuItemExit";
        this.menuItemExit.Size = new System.Drawing.Size(116, 22);
        this.menuItemExit.Text = "Exit";
        this.menuItemExit.Click += new System.EventHandler(this.ExitToolStripMenuItem_Click);
        // 
        // menuItemTools
        // 
        this.menuItemTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemToolsHistogramClassification});
        this.menuItemTools.Name = "menuItemTools";
        this.menuItemTools.Size = new System.Drawing.Size(44, 20);
        this.menuItemTools.Text = "Tools";
        // 
        // menuItemToolsHistogramClassification
        // 
        this.menuItemToolsHistogramClassification.Name = "menuItemToolsHistogramClassification";
        this.menuItemToolsHistogramClassification.Size = new System.Drawing.Size(107, 22);
        this.menuItemToolsHistogramClassification.Text = "Histogram";
        this.menuItemToolsHistogramClassification.Click += new System.EventHandler(this.HistogramClassificationWindow);
        // 
        // GestureForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(256, 174);
        this.Controls.Add(this.textBox2);
        this.Controls.Add(this.textBox1);
        this.Controls.Add(this.imageBoxHaar);
        this.Controls.Add(this.imageBoxDRaw);
        this.Controls.Add(this.menuStrip1);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MainMenuStrip = this.menuStrip1;
        this.MaximizeBox = false;
        this.Name = "MainForm";
        this.Text = "Winect";
        this.TopMost = true;
        ((System.ComponentModel.ISupportInitialize)(this.imageBoxDRaw)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.imageBoxHaar)).EndInit();
        this.menuStrip1.ResumeLayout(false);
        this.menuStrip1.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();

    }
    // ------ Windows Form Designer generated code ------>
}
