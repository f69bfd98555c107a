namespace SCSIdiag
{
    partial class Pump
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Pump));
            this.StartStopButton = new System.Windows.Forms.Button();
            this.PumpCount = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.ScreenUpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.label2 = new System.Windows.Forms.Label();
            this.SuccessfulCount = new System.Windows.Forms.TextBox();
            this.RemoteTotalPackets = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.RemoteGoodPackets = new System.Windows.Forms.TextBox();
            this.RemoteBadPackets = new System.Windows.Forms.TextBox();
            this.RemoteByteCount = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // StartStopButton
            // 
            this.StartStopButton.Location = new System.Drawing.Point(78, 249);
            this.StartStopButton.Name = "StartStopButton";
            this.StartStopButton.Size = new System.Drawing.Size(129, 37);
            this.StartStopButton.TabIndex = 0;
            this.StartStopButton.Text = "START";
            this.StartStopButton.UseVisualStyleBackColor = true;
            this.StartStopButton.Click += new System.EventHandler(this.StartStop_Click);
            // 
            // PumpCount
            // 
            this.PumpCount.Location = new System.Drawing.Point(71, 45);
            this.PumpCount.Name = "PumpCount";
            this.PumpCount.Size = new System.Drawing.Size(126, 20);
            this.PumpCount.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(64, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(143, 20);
            this.label1.TabIndex = 2;
            this.label1.Text = "Packets Pumped";
            // 
            // ScreenUpdateTimer
            // 
            this.ScreenUpdateTimer.Enabled = true;
            this.ScreenUpdateTimer.Interval = 250;
            this.ScreenUpdateTimer.Tick += new System.EventHandler(this.ScreenUpdateTimer_Tick);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(64, 73);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(166, 20);
            this.label2.TabIndex = 4;
            this.label2.Text = "Packets Successful";
            // 
            // SuccessfulCount
            // 
            this.SuccessfulCount.Location = new System.Drawing.Point(68, 96);
            this.SuccessfulCount.Name = "SuccessfulCount";
            this.SuccessfulCount.Size = new System.Drawing.Size(126, 20);
            this.SuccessfulCount.TabIndex = 3;
            // 
            // RemoteTotalPackets
            // 
            this.RemoteTotalPackets.Location = new System.Drawing.Point(133, 155);
            this.RemoteTotalPackets.Name = "RemoteTotalPackets";
            this.RemoteTotalPackets.Size = new System.Drawing.Size(97, 20);
            this.RemoteTotalPackets.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(68, 158);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(31, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Total";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(68, 177);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(33, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Good";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(68, 196);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(26, 13);
            this.label5.TabIndex = 8;
            this.label5.Text = "Bad";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(68, 215);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(59, 13);
            this.label6.TabIndex = 9;
            this.label6.Text = "Byte Count";
            // 
            // RemoteGoodPackets
            // 
            this.RemoteGoodPackets.Location = new System.Drawing.Point(133, 175);
            this.RemoteGoodPackets.Name = "RemoteGoodPackets";
            this.RemoteGoodPackets.Size = new System.Drawing.Size(97, 20);
            this.RemoteGoodPackets.TabIndex = 10;
            // 
            // RemoteBadPackets
            // 
            this.RemoteBadPackets.Location = new System.Drawing.Point(133, 195);
            this.RemoteBadPackets.Name = "RemoteBadPackets";
            this.RemoteBadPackets.Size = new System.Drawing.Size(97, 20);
            this.RemoteBadPackets.TabIndex = 11;
            // 
            // RemoteByteCount
            // 
            this.RemoteByteCount.Location = new System.Drawing.Point(133, 215);
            this.RemoteByteCount.Name = "RemoteByteCount";
            this.RemoteByteCount.Size = new System.Drawing.Size(97, 20);
            this.RemoteByteCount.TabIndex = 12;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(67, 128);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(151, 13);
            this.label7.TabIndex = 13;
            this.label7.Text = "Reported From Remote Target";
            // 
            // Pump
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 314);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.RemoteByteCount);
            this.Controls.Add(this.RemoteBadPackets);
            this.Controls.Add(this.RemoteGoodPackets);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.RemoteTotalPackets);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.SuccessfulCount);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.PumpCount);
            this.Controls.Add(this.StartStopButton);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Pump";
            this.Text = "Pump";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Pump_FormClosing);
            this.Load += new System.EventHandler(this.Pump_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button StartStopButton;
        private System.Windows.Forms.TextBox PumpCount;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Timer ScreenUpdateTimer;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox SuccessfulCount;
        private System.Windows.Forms.TextBox RemoteTotalPackets;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox RemoteGoodPackets;
        private System.Windows.Forms.TextBox RemoteBadPackets;
        private System.Windows.Forms.TextBox RemoteByteCount;
        private System.Windows.Forms.Label label7;
    }
}
