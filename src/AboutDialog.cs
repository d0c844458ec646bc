/*
 * A small fixed-size dialog that stays on top and does not show in the taskbar, holding three
 * labels and one button whose texts are all set empty here; clicking the button closes the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public sealed class AboutDialog : Form
{
    private IContainer components;
    private Label label1;
    private Label label2;
    private Button button1;
    private Label label3;

    public AboutDialog()
    {
        InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
        // Only the components container is released here; the labels and button in Controls are
        // disposed by base.Dispose.
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(AboutDialog));
        this.label1 = new Label();
        this.label2 = new Label();
        this.button1 = new Button();
        this.label3 = new Label();
        this.SuspendLayout();
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        this.label1.Location = new Point(25, 8);
        this.label1.Name = "label1";
        this.label1.Size = new Size(164, 20);
        this.label1.TabIndex = 0;
        this.label1.Tag = string.Empty;
        this.label1.Text = string.Empty;
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        this.label2.Location = new Point(9, 36);
        this.label2.Name = "label2";
        this.label2.Size = new Size(196, 20);
        this.label2.TabIndex = 1;
        this.label2.Tag = string.Empty;
        this.label2.Text = string.Empty;
        // 
        // button1
        // 
        this.button1.Location = new Point(60, 65);
        this.button1.Name = "button1";
        this.button1.Size = new Size(92, 37);
        this.button1.TabIndex = 2;
        this.button1.Text = string.Empty;
        this.button1.UseVisualStyleBackColor = true;
        this.button1.Click += new EventHandler(this.button1_Click);
        // 
        // label3
        // 
        this.label3.AutoSize = true;
        this.label3.Font = new Font("Microsoft Sans Serif", 10F);
        this.label3.Location = new Point(162, 82);
        this.label3.Name = "label3";
        this.label3.Size = new Size(43, 17);
        this.label3.TabIndex = 3;
        this.label3.Tag = string.Empty;
        this.label3.Text = string.Empty;
        // 
        // AboutDialog
        // 
        this.AutoScaleMode = AutoScaleMode.None;
        this.ClientSize = new Size(214, 108);
        this.Controls.Add(this.label3);
        this.Controls.Add(this.button1);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.label1);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
        this.Name = "AboutDialog";
        this.ShowInTaskbar = false;
        this.SizeGripStyle = SizeGripStyle.Hide;
        this.Text = "AboutDialog";
        this.TopMost = true;
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #region UI Function

    private void button1_Click(object sender, EventArgs e)
    {
        this.Close();
    }

    #endregion UI Function
}
