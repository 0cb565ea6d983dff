/*
 * Shows the attached device's status in labels and starts firmware updates. The update form fills
 * these labels through the write-only properties. The constructor creates the update form and
 * forces its window handle, so that form works while it stays hidden. Update path: two file
 * dialogs pick the firmware and key. StartUpdate reads both files whole into the update form's
 * upfw and key, shows that form, then starts its trd_update.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace NewUpdater {
	/// <summary>
	/// 主窗体
	/// </summary>
	public class Form_Main : Form {

		//升级窗体
		private Form_Update form_update;

		public Form_Main() {
			InitializeComponent();
			form_update = new Form_Update(this);
			// The update form's handle is created at once, with the form hidden: its HID port
			// notices the device and fills this form.
			IntPtr handle = form_update.Handle;
		}

		public string Usb_Status {
			set { label_Usb_Status.Text = value; }
		}

		public string FVersion {
			set { label_FVersion.Text = "Version: " + value; }
		}

		public string Serial {
			set { label_Serial.Text = "Serial: " + value; }
		}

		public string Pcnt {
			set { label_Pcnt.Text = "Pcnt: " + value; }
		}

		public uint Errcount {
			set { label_Errcount.Text = "Errcount: " + value; }
		}

		public uint Overcount {
			set { label_Overcount.Text = "Overcount: " + value; }
		}

		/// <summary>
		/// 选择固件和密钥文件
		/// </summary>
		private void button_Update_Click(object sender, EventArgs e) {
			OpenFileDialog fwdialog = new OpenFileDialog();
			fwdialog.Title = "Firmware file";
			OpenFileDialog keydialog = new OpenFileDialog();
			keydialog.Title = "Key file";
			// The && short-circuits, so the key dialog opens only after the firmware dialog
			// returns OK. Cancelling either dialog starts no update.
			if (fwdialog.ShowDialog() == DialogResult.OK && keydialog.ShowDialog() == DialogResult.OK)
				StartUpdate(fwdialog.FileName, keydialog.FileName);
		}

		/// <summary>
		/// 开始升级
		/// </summary>
		public void StartUpdate(string fwfile, string keyfile) {
			// Both files are read before the update form is shown. If either read throws, that
			// form stays hidden and trd_update is not started.
			form_update.upfw = File.ReadAllBytes(fwfile);
			form_update.key = File.ReadAllBytes(keyfile);
			form_update.Show();
			form_update.trd_update.Start();
		}

		#region Windows Form Designer generated code
		public Label label_Usb_Status;
		private Label label_FVersion;
		private Label label_Serial;
		private Label label_Pcnt;
		private Label label_Errcount;
		private Label label_Overcount;
		private Button button_Update;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			label_Usb_Status = new Label();
			label_FVersion = new Label();
			label_Serial = new Label();
			label_Pcnt = new Label();
			label_Errcount = new Label();
			label_Overcount = new Label();
			button_Update = new Button();
			SuspendLayout();
			// 
			// label_Usb_Status
			// 
			label_Usb_Status.BackColor = Color.Red;
			label_Usb_Status.Dock = DockStyle.Top;
			label_Usb_Status.Font = new Font("SimSun", 16F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
			label_Usb_Status.Name = "label_Usb_Status";
			label_Usb_Status.Size = new Size(360, 40);
			label_Usb_Status.Text = "No device connected.";
			label_Usb_Status.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// label_FVersion
			// 
			label_FVersion.Location = new Point(12, 50);
			label_FVersion.Name = "label_FVersion";
			label_FVersion.Size = new Size(336, 20);
			label_FVersion.Text = "Version: ";
			// 
			// label_Serial
			// 
			label_Serial.Location = new Point(12, 70);
			label_Serial.Name = "label_Serial";
			label_Serial.Size = new Size(336, 20);
			label_Serial.Text = "Serial: ";
			// 
			// label_Pcnt
			// 
			label_Pcnt.Location = new Point(12, 90);
			label_Pcnt.Name = "label_Pcnt";
			label_Pcnt.Size = new Size(336, 20);
			label_Pcnt.Text = "Pcnt: ";
			// 
			// label_Errcount
			// 
			label_Errcount.Location = new Point(12, 110);
			label_Errcount.Name = "label_Errcount";
			label_Errcount.Size = new Size(336, 20);
			label_Errcount.Text = "Errcount: ";
			// 
			// label_Overcount
			// 
			label_Overcount.Location = new Point(12, 130);
			label_Overcount.Name = "label_Overcount";
			label_Overcount.Size = new Size(336, 20);
			label_Overcount.Text = "Overcount: ";
			// 
			// button_Update
			// 
			button_Update.Location = new Point(12, 160);
			button_Update.Name = "button_Update";
			button_Update.Size = new Size(100, 28);
			button_Update.TabIndex = 0;
			button_Update.Text = "Update";
			button_Update.Click += new EventHandler(button_Update_Click);
			// 
			// Form_Main
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(360, 200);
			Controls.Add(button_Update);
			Controls.Add(label_Overcount);
			Controls.Add(label_Errcount);
			Controls.Add(label_Pcnt);
			Controls.Add(label_Serial);
			Controls.Add(label_FVersion);
			Controls.Add(label_Usb_Status);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			Name = "Form_Main";
			Text = "NewUpdater";
			ResumeLayout(false);
		}
		#endregion
	}
}
