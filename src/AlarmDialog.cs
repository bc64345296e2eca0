/*
 * Shows a small modal message box with an OK button and, optionally, a countdown that closes it by
 * itself. Each AlarmForm.ShowDialog overload first fills the title and label through
 * InitializeDisplay, then calls the base Form.ShowDialog, which blocks until the form closes. The
 * timeout overloads also start a one-second timer whose ticks update the label and close the form
 * when the count reaches zero. AlarmDialog and TimeoutAlarmDialog wrap this in static calls that
 * create and dispose a new form on every call.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VelteRex
{
    public class AlarmForm : Form
    {
        /// <summary>
        /// Text shown before the countdown suffix; each tick rebuilds the label from it.
        /// </summary>
        private string m_Message;
        /// <summary>
        /// Seconds left, counted down by OnTimerTick.
        /// </summary>
        private int m_Timeout;
        /// <summary>
        /// Created only when a positive timeout is given and null otherwise, which is what
        /// OnClosing checks.
        /// </summary>
        private Timer m_Timer;

        #region Public operations

        public AlarmForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns OK when the OK button closes the form; that button is also the AcceptButton, so
        /// Enter does the same.
        /// </summary>
        public DialogResult ShowDialog(string message, string title)
        {
            InitializeDisplay(message, title);

            return base.ShowDialog();
        }

        public DialogResult ShowDialog(string message, string title, int timeoutInSeconds)
        {
            InitializeDisplay(message, title, timeoutInSeconds);

            return base.ShowDialog();
        }
        
        public DialogResult ShowDialog(IWin32Window owner, string message, string title)
        {
            InitializeDisplay(message, title);

            return base.ShowDialog(owner);
        }

        public DialogResult ShowDialog(IWin32Window owner, string message, string title, int timeoutInSeconds)
        {
            InitializeDisplay(message, title, timeoutInSeconds);

            return base.ShowDialog(owner);
        }

        #endregion

        #region Private operations

        private void InitializeDisplay(string message, string title)
        {
            m_Message = message;
            this.Text = title;
            label_Text.Text = m_Message;
        }

        private void InitializeDisplay(string message, string title, int timeoutInSeconds)
        {
            m_Message = message;
            this.Text = title;
            label_Text.Text = m_Message;
            InitializeTimer(timeoutInSeconds);
        }

        /// <summary>
        /// A timeout of zero or less starts no timer, so the label keeps the plain message and the
        /// form stays open until the user closes it. With 10, the label shows the message followed
        /// by "(10)." and the timer then ticks once a second.
        /// </summary>
        private void InitializeTimer(int timeoutInSeconds)
        {
            m_Timeout = timeoutInSeconds;
            if (m_Timeout > 0)
            {
                m_Timer = new Timer();
                m_Timer.Tick += OnTimerTick;
                m_Timer.Interval = 1000;
                m_Timer.Enabled = true;
                m_Timer.Start();

                label_Text.Text = m_Message + "(" + m_Timeout.ToString() + ").";
            }
        }

        private void OnTimerTick(Object source, EventArgs args)
        {
            // The decrement comes first. With m_Timeout at 10, the first tick shows 9, and the
            // tenth tick shows 0 and closes the form, about ten seconds after it appeared.
            if (--m_Timeout >= 0)
            {
                label_Text.Text = m_Message + " (" + m_Timeout.ToString() + ").";
            }

            if (m_Timeout <= 0)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Wired to FormClosing in InitializeComponent; stopping and disposing the timer here keeps
        /// it from ticking against a closed form.
        /// </summary>
        private void OnClosing(Object source, EventArgs args)
        {
            if (null != m_Timer)
            {
                m_Timer.Stop();
                m_Timer.Enabled = false;
                m_Timer.Dispose();
            }
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        System.ComponentModel.IContainer components;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.label_Text = new System.Windows.Forms.Label();
            this.button_OK = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();

            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new
            System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new
            System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tableLayoutPanel1.Controls.Add(this.label_Text, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.button_OK, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(464, 161);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // label_Text
            // 
            this.label_Text.AutoSize = true;
            this.label_Text.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label_Text.Font = new System.Drawing.Font("宋体", 9F);
            this.label_Text.Location = new System.Drawing.Point(6, 6);
            this.label_Text.Margin = new System.Windows.Forms.Padding(6);
            this.label_Text.Name = "label_Text";
            this.label_Text.Size = new System.Drawing.Size(452, 113);
            this.label_Text.TabIndex = 2;
            this.label_Text.Text = "This is a warning.";
            this.label_Text.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // button_OK
            // 
            this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_OK.Dock = System.Windows.Forms.DockStyle.Right;
            this.button_OK.Font = new System.Drawing.Font("宋体", 9F);
            this.button_OK.Location = new System.Drawing.Point(372, 131);
            this.button_OK.Margin = new System.Windows.Forms.Padding(6);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(86, 24);
            this.button_OK.TabIndex = 0;
            this.button_OK.Text = "OK";
            this.button_OK.UseVisualStyleBackColor = true;
            // 
            // AlarmForm
            // 
            this.AcceptButton = this.button_OK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(464, 161);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Font = new System.Drawing.Font("宋体", 9F);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AlarmForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Warning";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
        
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label label_Text;
        private System.Windows.Forms.Button button_OK;
        #endregion
    }

    public class AlarmDialog
    {
        public static DialogResult Show(string message, string title)
        {
            DialogResult dr;

            // The using block disposes the form once the modal call returns.
            using (var alarmForm = new AlarmForm())
            {
                dr = alarmForm.ShowDialog(message, title);
            }

            return dr;
        }

        public static DialogResult Show(IWin32Window owner, string message, string title)
        {
            DialogResult dr;

            using (var alarmForm = new AlarmForm())
            {
                alarmForm.StartPosition = FormStartPosition.CenterParent;
                dr = alarmForm.ShowDialog(owner, message, title);
            }

            return dr;
        }
    }

    public class TimeoutAlarmDialog
    {
        /// <summary>
        /// Countdown length in seconds for every TimeoutAlarmDialog call; both Show methods discard
        /// the dialog result.
        /// </summary>
        public const int DefaultAlarmTimeout = 10;

        public static void Show(IWin32Window owner, string message, string title)
        {
            using (var alarmForm = new AlarmForm())
            {
                alarmForm.StartPosition = FormStartPosition.CenterParent;
                alarmForm.ShowDialog(owner, message, title, DefaultAlarmTimeout);
            }
        }

        public static void Show(string message, string title)
        {
            using (var alarmForm = new AlarmForm())
            {
                alarmForm.ShowDialog(message, title, DefaultAlarmTimeout);
            }
        }
    }
}
