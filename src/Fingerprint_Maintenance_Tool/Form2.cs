/*
 * Splash form shown before the main form. When first displayed it sets a wait message and starts a
 * background worker, which runs FMTContext.FindProblems with the run type. If that returns true,
 * the worker sleeps so the splash stays up for at least minSecondsToDisplaySplash seconds. When
 * the worker completes, the form closes, ending its message loop. OnPaint stretches a bitmap
 * resource over the whole client area.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Fingerprint_Maintenance_Tool
{
	/// <summary>
	/// Summary description for Form2.
	/// </summary>
	public class Form2 : System.Windows.Forms.Form
	{
		#region Members
		#pragma warning disable
		private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.Label label1;
        #pragma warning restore

        /// <summary>
        /// Copied from Program.FMTContext in the constructor, so that static must be set before
        /// this form is created.
        /// </summary>
        private FMTWorker FMTContext = null;

        /// <summary>
        /// Passed unchanged to FindProblems.
        /// </summary>
        private string displayRunType = "";

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Applied only when FindProblems returns true; on false the splash closes as soon as the
		/// work ends.
		/// </summary>
		private int minSecondsToDisplaySplash = 5;
        #endregion

		///////////////////////////////////////////////////////////////////////////////////////////
		#region Constructor
        public Form2(string runtype)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            displayRunType = runtype;
            //get reference to FMT
            FMTContext = Program.FMTContext;
        }
		#endregion		
		
		#region PrivateDesignerCode
        ///////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        // Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        ///////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form2));
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Location = new System.Drawing.Point(12, 394);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(610, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "label1";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label1.UseWaitCursor = true;
            // 
            // Form2
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(634, 465);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form2";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Fingerprint Maintenance Tool";
            this.UseWaitCursor = true;
            this.Load += new System.EventHandler(this.Form2_Load);
            this.Shown += new System.EventHandler(this.Form2_Shown);
            this.ResumeLayout(false);

        }
        #endregion

        private void Form2_Load(object sender, System.EventArgs e)
		{
			
		}
        ///////////////////////////////////////////////////////////////////////////////////////////
        protected override void OnPaint(PaintEventArgs e)
        {
            // The using block disposes the bitmap once each paint has finished.
            using (Bitmap newBitmap = Fingerprint_Maintenance_Tool.Properties.Resources.IDTC)
            {
                // Mapping the full source rectangle onto ClientRectangle scales the image to the
                // form's size, whatever its aspect ratio.
                e.Graphics.DrawImage(newBitmap, this.ClientRectangle,
                  new Rectangle(0, 0, newBitmap.Width, newBitmap.Height),
                  GraphicsUnit.Pixel);
            }
        }

		/// <summary>
		/// Runs on a worker thread, so it touches no controls and only calls into FMTContext.
		/// </summary>
		private void backgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			DateTime startTime = System.DateTime.Now;

            System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;
            bool didSetupAndConnect = FMTContext.FindProblems(displayRunType);

			//determine if splash screen has appeared long enough
			if (didSetupAndConnect)
			{
				DateTime endTime = System.DateTime.Now;
				TimeSpan mytimespan = endTime - startTime;
				// Whole seconds, multiplied by 1000 below. A 2.4 s check truncates to 2, so
				// 5 - 2 = 3 and the thread sleeps 3000 ms.
				int sleepSeconds = minSecondsToDisplaySplash - (int)mytimespan.TotalSeconds;
				// A check taking five seconds or longer gives zero or less, so no sleep happens.
				if (sleepSeconds > 0)
				{
					System.Threading.Thread.Sleep(sleepSeconds * 1000);
				}
			}
		}

        ///////////////////////////////////////////////////////////////////////////////////////////
        private void Form2_Shown(object sender, System.EventArgs e)
        {
            // Shown fires after the form first appears, so this message is visible before the work
            // starts.
            label1.Text = Fingerprint_Maintenance_Tool.Properties.Resources.msgApplicationConnectingWait;
            backgroundWorker1.RunWorkerAsync();
        }

        ///////////////////////////////////////////////////////////////////////////////////////////
        private void backgroundWorker1_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Raised whether DoWork returned normally or threw; closing ends the splash's message
            // loop so Program can open the main form.
            Close();
        }

    }
}
