/*
 * Shows a borderless progress window with a logo, a status label and animated dots, in one of two
 * colour schemes. Setting FormMode to a new value, or loading the form, runs SetFormMode, which
 * swaps the logo image and the colours of the form, label and dots. Closing stops the dots' timer.
 * Disposal disposes the dots and clears their field, which makes later SetFormMode calls do
 * nothing.
 */
using Obrabex.Sdx.Office.Outlook.Properties;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obrabex.Sdx.Office.Outlook.Legacy
{
    class ProgressForm : Form
    {
        /// <summary>
        /// This colour is the form background in White mode, the dot colour in Coloured mode and
        /// the border colour drawn in OnPaint.
        /// </summary>
        private Color _backgroundColor = Color.FromArgb(0, 17, 69);
        private IContainer components;
        private IndeterminateProgressDots progressDots;
        private Label lblState;
        private ProgressFormMode _formMode;
        private PictureBox pbSwitchLogo;

        /// <summary>
        /// Assigning the value it already holds does nothing, so repeated assignments do not reload
        /// the logo image.
        /// </summary>
        public ProgressFormMode FormMode
        {
            get { return _formMode; }
            set
            {
                if (_formMode != value)
                {
                    _formMode = value;
                    SetFormMode();
                }
            }
        }

        /// <summary>
        /// closeEnabled is ignored, so this behaves the same as the parameterless constructor.
        /// </summary>
        public ProgressForm(bool closeEnabled) : this()
        {

        }

        public ProgressForm()
        {
            InitializeComponent();

            // With UserPaint, AllPaintingInWmPaint and OptimizedDoubleBuffer together, OnPaint
            // draws into a back buffer, so the border repaint does not flicker.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            // In high-contrast mode the window colour is used. SetFormMode on load still applies
            // the mode's colours.
            if (SystemInformation.HighContrast)
            {
                this.BackColor = SystemColors.Window;
            }
        }

        #region Properties

        /// <summary>
        /// State can only be set. The label autosizes, so longer text grows it rightward from x 14.
        /// </summary>
        public string State
        {
            set
            {
                lblState.Text = value;
            }
        }

        #endregion
        #region Overrides
        protected override void OnLoad(EventArgs e)
        {
            // Modes are applied here as well because the setter only reacts to a change. The
            // default mode would otherwise never be applied after construction.
            SetFormMode();

            base.OnLoad(e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The dots are stopped before closing so the timer stops firing.
            progressDots.Stop();

            base.OnClosing(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The border is drawn in the brand colour because the form has no frame of its own.
            ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle, _backgroundColor, ButtonBorderStyle.Solid);

            base.OnPaint(e);
        }

        #endregion


        private void SetFormMode()
        {
            // After Dispose the controls are gone. This guard stops a late mode change from
            // touching them.
            if (progressDots == null) { return; }

            ProgressFormMode mode = _formMode;
            // A mode other than White or Coloured matches no case, so the current colours and logo
            // stay as they are.
            switch (mode)
            {
                case ProgressFormMode.White:
                    {
                        lblState.ForeColor = progressDots.ForeColor = Color.White;
                        this.BackColor = progressDots.BackColor = _backgroundColor;
                        pbSwitchLogo.Image = Properties.Resources.switchLogoWhite;
                        break;
                    }
                case ProgressFormMode.Coloured:
                    {
                        lblState.ForeColor = Color.Black;
                        this.BackColor = progressDots.BackColor = Color.White;
                        progressDots.ForeColor = _backgroundColor;
                        pbSwitchLogo.Image = Properties.Resources.obrabexSwitchLogo;
                        break;
                    }
            }
        }
        /// <summary>
        /// Setting Cancel before Close makes ProgressDialogWrapper report CancelPending, because it
        /// counts a Cancel result only when the close did not come through its own Close.
        /// </summary>
        private void BtnCloseClick(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                // The dots are not in components, so they need their own dispose. Clearing the
                // field afterwards makes SetFormMode a no-op.
                progressDots.Dispose();
            }
            // This runs whether or not disposing is true, so SetFormMode finds null on either
            // path.
            this.progressDots = null;
            base.Dispose(disposing);
        }

        #region Designer
        /// <summary>
        /// The 552-pixel dots control at x 6 leaves 6 pixels on each side of the 564-pixel client
        /// area.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressForm));
            this.lblState = new System.Windows.Forms.Label();
            this.pbSwitchLogo = new System.Windows.Forms.PictureBox();
            this.progressDots = new Obrabex.Sdx.Office.Outlook.Legacy.IndeterminateProgressDots();
            ((System.ComponentModel.ISupportInitialize)(this.pbSwitchLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // lblState
            // 
            this.lblState.AutoSize = true;
            this.lblState.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblState.ForeColor = System.Drawing.Color.White;
            this.lblState.Location = new System.Drawing.Point(14, 260);
            this.lblState.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblState.Name = "lblState";
            this.lblState.Size = new System.Drawing.Size(0, 25);
            this.lblState.TabIndex = 3;
            // 
            // pbSwitchLogo
            // 
            this.pbSwitchLogo.Image = global::Obrabex.Sdx.Office.Outlook.Properties.Resources.switchLogoWhite;
            this.pbSwitchLogo.Location = new System.Drawing.Point(112, 68);
            this.pbSwitchLogo.Margin = new System.Windows.Forms.Padding(0);
            this.pbSwitchLogo.Name = "pbSwitchLogo";
            this.pbSwitchLogo.Size = new System.Drawing.Size(339, 126);
            this.pbSwitchLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbSwitchLogo.TabIndex = 4;
            this.pbSwitchLogo.TabStop = false;
            // 
            // progressDots
            // 
            this.progressDots.DotCount = 5;
            this.progressDots.DotSize = 5;
            this.progressDots.DotType = Obrabex.Sdx.Office.Outlook.Legacy.ProgressDotType.Square;
            this.progressDots.ForeColor = System.Drawing.Color.White;
            this.progressDots.Location = new System.Drawing.Point(6, 205);
            this.progressDots.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.progressDots.Name = "progressDots";
            this.progressDots.Size = new System.Drawing.Size(552, 35);
            this.progressDots.TabIndex = 1;
            this.progressDots.Text = "indeterminateProgressDots1";
            // 
            // ProgressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(17)))), ((int)(((byte)(69)))));
            this.ClientSize = new System.Drawing.Size(564, 298);
            this.ControlBox = false;
            this.Controls.Add(this.pbSwitchLogo);
            this.Controls.Add(this.lblState);
            this.Controls.Add(this.progressDots);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "ProgressForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Switch";
            ((System.ComponentModel.ISupportInitialize)(this.pbSwitchLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }


}
