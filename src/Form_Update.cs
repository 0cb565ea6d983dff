/*
 * Runs a firmware update of a USB HID device from a borderless progress window, and decodes the
 * reports the device sends back into the main form's status fields. trd_update is created here but
 * not started; starting it runs UpdateThread, which sends a restart command, waits for the device
 * to become ready, sends a 32-byte key, streams upfw in 512-byte blocks and ends with a closing
 * command. usb_OnDataRecieved runs each incoming report on the UI thread and sets the volatile
 * fields updateready, getkey and rb, which the update thread polls. These fields are the only
 * channel between the two. EndUpdate hides the window, enables the main form again and builds a
 * fresh thread for the next run.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using UsbLibrary;

namespace NewUpdater {
	/// <summary>
	/// 升级窗体
	/// </summary>
	public class Form_Update : Form {

		//命令组
		public readonly byte[] UCMD_UPDATE = { 0x4E, 0x45, 0x45, 0x44, 0x55, 0x50, 0x44, 0x41 };
		/// <summary>
		/// Status reports are matched on the first four bytes of this array, and the fallback
		/// branch matches only the first three.
		/// </summary>
		public readonly byte[] UCMD_ADC = { 0x41, 0x44, 0x43, 0x35, 0x41, 0x44, 0x43, 0x35 };
		/// <summary>
		/// The same prefix heads each outgoing block header and each incoming block
		/// acknowledgement.
		/// </summary>
		public readonly byte[] UCMD_WRAP = { 0x57, 0x52, 0x41, 0x50 };
		public readonly byte[] UCMD_RDAP = { 0x52, 0x44, 0x41, 0x50 };
		public readonly byte[] UCMD_WRERR = { 0x57, 0x45, 0x52, 0x52 };
		public readonly byte[] UCMD_KEY = { 0x4b, 0x45, 0x59, 0x3a };

		private uint wrerrcnt = 0;              //写入flash错误计数
		private volatile bool updateready = false;  //防止升级未准备妥当
		/// <summary>
		/// Counts every report the handler processes on the UI thread; UpdateThread compares it
		/// against a snapshot to tell whether the device is sending anything.
		/// </summary>
		private uint upackcnt = 0;          //上报包计数

		//升级数据
		public byte[] upfw = null;          //升级固件
		/// <summary>
		/// Must hold at least 32 bytes before UpdateThread runs, because bytes 0..31 are copied
		/// into the key report.
		/// </summary>
		public byte[] key = null;           //升级密钥
		private volatile bool getkey;          //密钥传输完成
		private int adc;                    //adc值
		private byte[] fw = null;           //接收数据缓冲
		/// <summary>
		/// 0xFFFFFFFF means no acknowledgement is pending; the handler stores the acknowledged
		/// block offset here, and UpdateThread resets it after each block.
		/// </summary>
		private volatile uint rb = 0xffffffff;      //下位机返回的已接收地址
		/// <summary>
		/// Marks each 32-byte chunk received in an RDAP reply; the 2016 entries cover addresses 0
		/// to 64511.
		/// </summary>
		private volatile byte[] block = new byte[64512 / 32]; //接收64512BYTE,按照32划分为2016块
		private volatile byte[] wrdone = new byte[64512 / 32];      //字写入完成

		//线程
		public Thread trd_update;
		//主窗体
		private Form_Main fm;

		public Form_Update(Form_Main form) {
			InitializeComponent();
			fm = form;
			NewUpdateThread();
		}

		/// <summary>
		/// 创建升级线程
		/// </summary>
		private void NewUpdateThread() {
			// The thread is only created here, and a Thread object can be started once, which is
			// why EndUpdate calls this again.
			trd_update = new Thread(new ThreadStart(UpdateThread));
			trd_update.IsBackground = true;
			trd_update.Priority = ThreadPriority.AboveNormal;
		}

		/// <summary>
		/// 结束升级
		/// </summary>
		private void EndUpdate() {
			// Hides this form and enables the main form on the UI thread, then prepares a fresh
			// thread for the next update, as a Thread runs once.
			if (InvokeRequired) {
				try {
					Invoke(new MethodInvoker(EndUpdate));
				} catch { }
			} else {
				Visible = false;
				fm.Enabled = true;
				NewUpdateThread();
			}
		}

		protected override void OnHandleCreated(EventArgs e) {
			base.OnHandleCreated(e);
			// The HID library needs this window's handle to receive device-change notifications,
			// which WndProc then forwards to it.
			hid_bloader.RegisterHandle(Handle);
		}

		protected override void WndProc(ref Message m) {
			// Every message goes to the HID port before default handling, so arrival and removal
			// events are raised from here.
			hid_bloader.ParseMessages(ref m);
			base.WndProc(ref m);
		}

		private delegate void dSetInt(int num);
		/// <summary>
		/// Marshals to the UI thread; the callers pass values from 0 to 99, inside the bar's
		/// default range.
		/// </summary>
		private void SetPro(int prc) {
			if (progressBar1.InvokeRequired) {
				dSetInt di = new dSetInt(SetPro);
				try {
					Invoke(di, new object[] { prc });
				} catch { }
			} else
				progressBar1.Value = prc;
		}

		private delegate void DSetStr(Control ctr, string str);
		/// <summary>
		/// 设置控件文本
		/// </summary>
		/// <param name="str">字符串</param>
		private void SetStr(Control ctr, string str) {
			if (ctr.InvokeRequired) {
				DSetStr di = new DSetStr(SetStr);
				try {
					Invoke(di, new object[] { ctr, str });
				} catch { }
			} else
				ctr.Text = str;
		}

		/// <summary>
		/// 获取设备信息
		/// </summary>
		/// <returns></returns>
		public bool Getdeviceinfo() {
			// Builds a 65-byte report: byte 0 is the report ID and bytes 1..64 are the payload.
			// The reply arrives later through usb_OnDataRecieved, so true only means the report
			// was sent.
			byte[] buf = new byte[65];
			buf[0] = 0;
			buf[1] = 0x41;
			buf[2] = 0x43;
			buf[3] = 0x4b;
			buf[4] = 0x43;
			buf[5] = 0x41;
			buf[6] = 0x4c;
			if (hid_bloader.SpecifiedDevice != null) {
				hid_bloader.SpecifiedDevice.SendData(buf);
				return true;
			} else 
				return false;
		}

		/// <summary>
		/// 设置升级窗体进度条文本
		/// </summary>
		/// <param name="str">进度条文本</param>
		private void SetProgressBarText(string str) {
			SetStr(label_UpdateMsg, str);
		}

		/// <summary>
		/// 升级行为线程
		/// </summary>
		public void UpdateThread() {
			// The main form stays disabled during the update. It is disabled on the UI thread, and
			// every way out of this method enables it again there through EndUpdate.
			Invoke(new MethodInvoker(delegate { fm.Enabled = false; }));
			//升级前切换设备
			Thread.Sleep(20);
			Application.DoEvents();
			if (hid_bloader.SpecifiedDevice == null) {
				MessageBox.Show("Error:Device not connect!", "Error");
				EndUpdate();
				return;
			}
			uint i, j;
			UInt32 checksum;
			byte[] buf_usb = new byte[65];
			byte[] buf_ctrl_usb = new byte[65];
			//发送restart命令
			buf_usb[1] = UCMD_UPDATE[0];
			buf_usb[2] = UCMD_UPDATE[1];
			buf_usb[3] = UCMD_UPDATE[2];
			buf_usb[4] = UCMD_UPDATE[3];
			buf_usb[5] = UCMD_UPDATE[4];
			buf_usb[6] = UCMD_UPDATE[5];
			buf_usb[7] = UCMD_UPDATE[6];
			buf_usb[8] = UCMD_UPDATE[7];
			// Up to five attempts, 300 ms apart; the loop leaves on the first send that does not
			// throw, and continues to the wait even if all five fail.
			for (int retrytimes = 0; retrytimes < 5; retrytimes++) {
				try {
					hid_bloader.SpecifiedDevice.SendData(buf_usb);
					hid_bloader.SpecifiedDevice.CreateInputReport();
					hid_bloader.CheckDevicePresent();
					SetProgressBarText("Waiting for device restart...");
				} catch (Exception) {
					SetProgressBarText("Restart Command send failure!");
					System.Threading.Thread.Sleep(300);
					continue;
				}
				break;
			}
			//确认设备进入升级模式
			i = 0;
			// More than four reports after the snapshot also count as ready: with j at 10, the
			// loop exits once upackcnt reaches 15.
			j = upackcnt;
			DateTime Dt = DateTime.Now;
			while (!updateready) {
				//已经连续接收到4包即认为准备完成，退出等待
				if (j + 4 < upackcnt) break;
				System.Threading.Thread.Sleep(100);
				Application.DoEvents();
				i++;
				SetProgressBarText("Waiting..." + (i / 10.0).ToString("F1") + "S");
				// i counts 100 ms sleeps, so the user is asked after 61 steps, about 6.1 seconds.
				if (i > 60) {//wait for 6second
					if (MessageBox.Show("No respond after send reset command! Ignore?\n\rYou can try unplug/plug the device before click OK.",
							 "Warning", MessageBoxButtons.OKCancel) == DialogResult.OK)
						break;
					else {
						EndUpdate();
						return;
					}
				}
			}
			SetProgressBarText("Updating...");
			//发送密钥信息
			//00 4B 45 59 3A 0D 0A
			byte[] send_usb = new byte[65];
			send_usb[1] = UCMD_KEY[0];
			send_usb[2] = UCMD_KEY[1];
			send_usb[3] = UCMD_KEY[2];
			send_usb[4] = UCMD_KEY[3];
			for (int g = 0; g < 32; g++)
				send_usb[5 + g] = key[g];
			getkey = false;
			i = 0;
			Dt = DateTime.Now;
			// Resends the key about every 10 ms until the handler sets getkey; the 5-second limit
			// is measured from Dt.
			while (!getkey) {
				try {
					hid_bloader.SpecifiedDevice.SendData(send_usb);
					hid_bloader.SpecifiedDevice.CreateInputReport();
					hid_bloader.CheckDevicePresent();
				} catch { }
				SetProgressBarText("Writing the Key...");
				System.Threading.Thread.Sleep(10);
				Application.DoEvents();
				i++;
				if (Dt.AddSeconds(5).CompareTo(DateTime.Now) < 0) {//wait for 5second
					if (MessageBox.Show("No respond after send the Key! Ignore?\n\rThe Key is important, the device may stop working without it." ,
						"Warning", MessageBoxButtons.OKCancel) == DialogResult.OK)
						break;
					else {
						EndUpdate();
						return;
					}
				}
			}
			SetProgressBarText("Prepareing Update...");
            //写入程序数据
            //开始写入 57 52 41 50 04 00 00 00 00 00 00 00 00 10 00 00 00 10 3B 0D
            send_usb[1] = UCMD_WRAP[0];
			send_usb[2] = UCMD_WRAP[1];
			send_usb[3] = UCMD_WRAP[2];
			send_usb[4] = UCMD_WRAP[3];
			// Sends the firmware in 512-byte blocks. Bytes 5..8 carry the block offset, low byte
			// first, and byte 13 carries the number of 64-byte reports that follow. The firmware is
			// padded with zeros to whole reports, so its last bytes are sent too.
			Array.Resize(ref upfw, (upfw.Length + 63) / 64 * 64);
			// With 1024 bytes, blocks start at 0 and 512; at 512, 512 + 512 >= 1024 selects the
			// last-block branch with (1024 - 512) / 64 = 8 reports.
			for (i = 0; i < upfw.Length; i += 512) {
				send_usb[8] = (byte)((i >> 24) & 0xff);
				send_usb[7] = (byte)((i >> 16) & 0xff);
				send_usb[6] = (byte)((i >> 8) & 0xff);
				send_usb[5] = (byte)((i >> 0) & 0xff);
				//如果要写入的长度超过512则按512拆分
				if (i + 512 >= upfw.Length) {
					send_usb[16] = send_usb[15] = send_usb[14] = 0;
					send_usb[13] = (byte)((upfw.Length - i) / 64);
					checksum = 0;
					// Sums 16 little-endian 32-bit words per 64-byte report, wrapping modulo 2^32
					// in the default unchecked context.
					for (int g = 0; g < (send_usb[13] * 16); g++) {
						uint orival = 0x00000000;
						orival = (uint)upfw[i + g * 4 + 3];
						orival <<= 8;
						orival |= (uint)(upfw[i + g * 4 + 2]);
						orival <<= 8;
						orival |= (uint)(upfw[i + g * 4 + 1]);
						orival <<= 8;
						orival |= (uint)(upfw[i + g * 4 + 0]);
						checksum += orival;
					}
				} else {
					send_usb[16] = send_usb[15] = send_usb[14] = 0;
					send_usb[13] = 8;
					checksum = 0;
					for (short g = 0; g < 128; g++) {
						uint orival = 0x00000000;
						orival = (uint)upfw[ i + g * 4 + 3 ];
						orival <<= 8;
						orival |= (uint)(upfw[ i + g * 4 + 2 ]);
						orival <<= 8;
						orival |= (uint)(upfw[ i + g * 4 + 1 ]);
						orival <<= 8;
						orival |= (uint)(upfw[ i + g * 4 + 0 ]);
						checksum += orival;
					}
				}
				// The checksum goes into bytes 9..12, low byte first, like the offset.
				send_usb[12] = (byte)((checksum >> 24) & 0xff);
				send_usb[11] = (byte)((checksum >> 16) & 0xff);
				send_usb[10] = (byte)((checksum >> 8) & 0xff);
				send_usb[9] = (byte)((checksum >> 0) & 0xff);
				int percent;
				DateTime blockstart = DateTime.Now;
				// Each pass sends the header and then its data reports. The block is repeated
				// until an acknowledgement for this exact offset arrives.
				do {
					hid_bloader.SpecifiedDevice.SendData(send_usb);
					//发数据
					for (short g = 0 ; g < send_usb[13]; g++) {
						// Byte 0 carries the report's index within the block (0..7) instead of a
						// zero report ID.
						buf_ctrl_usb[0] = (byte)(g & 0xff);
						for (short l = 0; l < 64; l++)
							buf_ctrl_usb[l + 1] = upfw[g * 64 + i + l];
						hid_bloader.SpecifiedDevice.SendData(buf_ctrl_usb);
					}
					//更新进度条
					percent = (int)((i * 100) / upfw.Length);
					SetPro(percent);

					TimeSpan elapsed = DateTime.Now - blockstart;
					if (elapsed.Seconds > 15) {
						MessageBox.Show("Time out!", "Err!", MessageBoxButtons.OK, MessageBoxIcon.Error);
						EndUpdate();
						return;
					}
					UInt64 polls = 0;
					// Polls about 3000 times at 1 ms each; if rb still differs, the outer loop
					// resends the whole block.
					while (rb != i) {
						hid_bloader.SpecifiedDevice.CreateInputReport();
						System.Threading.Thread.Sleep(1);
						Application.DoEvents();
						polls++;
						if (polls > 3000) break;
					}
				}
				while (rb != i);
				// Clearing rb means a late acknowledgement for this block cannot match the next
				// offset.
				rb = 0xFFFFFFFF;
				SetProgressBarText("Updating..." + percent.ToString() + "%");
			}
			// Closing command; no reply is awaited before success is shown.
			send_usb[1] = 0x44;
			send_usb[2] = 0x4F;
			send_usb[3] = 0x4E;
			send_usb[4] = 0x45;
			send_usb[5] = 0x44;
			send_usb[6] = 0x4F;
			send_usb[7] = 0x4E;
			send_usb[8] = 0x45;
			hid_bloader.SpecifiedDevice.SendData(send_usb);
			MessageBox.Show("Update Successful!", "Done", MessageBoxButtons.OK, MessageBoxIcon.Information);
			EndUpdate();
		}

		private void usb_OnDataRecieved(object sender, DataRecievedEventArgs args) {
			// Re-invoking on the UI thread keeps all counter, flag and main-form updates on one
			// thread. The status branch reads indexes up to 57.
			if (InvokeRequired) {
				try {
					Invoke(new DataRecievedEventHandler(usb_OnDataRecieved), new object[] { sender, args });
				} catch (Exception ef) {
					Console.WriteLine(ef.ToString());
				}
			} else {
				upackcnt++;
				// The ADC value is read from bytes 5..8, high byte first.
				if (args.data[1] == UCMD_ADC[0] && args.data[2] == UCMD_ADC[1] && args.data[3] == UCMD_ADC[2]
					 && args.data[4] == UCMD_ADC[3]) {//ADC值检查
					int cv = (int)args.data[5];
					cv <<= 8;
					cv |= args.data[6];
					cv <<= 8;
					cv |= args.data[7];
					cv <<= 8;
					cv |= args.data[8];
					adc = cv;
					//设备状态
					if (args.data[9] == 0x52 && args.data[10] == 0x45 && args.data[11] == 0x41 && args.data[12] == 0x44 && args.data[13] == 0x59) {
						if (args.data[14] == 0x53 && args.data[15] == 0x45 && args.data[16] == 0x52) {
							uint serial = (UInt32)args.data[17];
							serial <<= 8;
							serial |= (UInt32)args.data[18];
							serial <<= 8;
							serial |= (UInt32)args.data[19];
							serial <<= 8;
							serial |= (UInt32)args.data[20];
							fm.Serial = String.Format("{0:X}", serial);
						}
						if (args.data[21] == 0x44 && args.data[22] == 0x54) {
							byte[] tmp = new byte[64];
							Array.Clear(tmp, 0, 64);
							// Copies at most 19 bytes starting at index 23 and stops after a zero.
							// The string is built from all 64 bytes of tmp, so it ends in zero
							// characters.
							for (int loopcnt = 0; loopcnt < 19; loopcnt++) {
								tmp[ loopcnt ] = args.data[23 + loopcnt ];
								if (tmp[loopcnt] == 0x00) break;
							}
							fm.FVersion = Encoding.ASCII.GetString(tmp);
				        }
						// Three little-endian 32-bit counters follow at bytes 46..49, 50..53 and
						// 54..57.
						if (args.data[42] == 0x4C && args.data[43] == 0x4F && args.data[44] == 0x47) {
							UInt32 fval = 0;
							fval |= (UInt32)(args.data[49]);
							fval <<= 8;
							fval |= (UInt32)(args.data[48]);
							fval <<= 8;
							fval |= (UInt32)(args.data[47]);
							fval <<= 8;
							fval |= (UInt32)(args.data[46]);
							fm.Pcnt = fval.ToString();

							fval = 0;
							fval |= (UInt32)(args.data[53]);
							fval <<= 8;
							fval |= (UInt32)(args.data[52]);
							fval <<= 8;
							fval |= (UInt32)(args.data[51]);
							fval <<= 8;
							fval |= (UInt32)(args.data[50]);
							fm.Errcount = fval;

							fval = 0;
							fval |= (UInt32)(args.data[57]);
							fval <<= 8;
							fval |= (UInt32)(args.data[56]);
							fval <<= 8;
							fval |= (UInt32)(args.data[55]);
							fval <<= 8;
							fval |= (UInt32)(args.data[54]);
							fm.Overcount = fval;
						}
					}
				} else if (UCMD_RDAP[0] == args.data[1] && args.data[2] == UCMD_RDAP[1]
					&& args.data[3] == UCMD_RDAP[2] && args.data[4] == UCMD_RDAP[3]) {//地址数据检查
					// Allocated on the first RDAP reply and kept afterwards.
					if (fw == null)
						fw = new byte[128 * 992];
					uint addr = args.data[8];
					addr <<= 8;
					addr |= args.data[7];
					addr <<= 8;
					addr |= args.data[6];
					addr <<= 8;
					addr |= args.data[5];
					// An address of at most 64480 keeps addr + 31 inside the first 64512 bytes and
					// addr / 32 inside block; the progress value stays between 0 and 99.
					if (addr <= 64480) {
						for (uint i = 0 ; i < 32; i++)
							fw[addr + i] = args.data[9 + i];
						block[addr / 32] = 1;
						progressBar1.Value = (int)(addr * 100 / 64512);
					}
				} else if (UCMD_WRAP[0] == args.data[1] && args.data[2] == UCMD_WRAP[1]
					&& args.data[3] == UCMD_WRAP[2] && args.data[4] == UCMD_WRAP[3]) {//地址数据检查
					// Only replies with the two status bytes at 9..10 count as acknowledgements.
					// Each one also sets updateready, so an acknowledgement ends the readiness
					// wait too.
					if (args.data[9] == 0x4f && args.data[10] == 0x4B) {
						rb = args.data[8];
						rb <<= 8;
						rb |= args.data[7];
						rb <<= 8;
						rb |= args.data[6];
						rb <<= 8;
						rb |= args.data[5];
						updateready = true;
					}
				} else if (UCMD_KEY[0] == args.data[1] && args.data[2] == UCMD_KEY[1]
					&& args.data[3] == UCMD_KEY[2] && args.data[4] == UCMD_KEY[3]) {
					getkey = true;
				} else if (UCMD_WRERR[0] == args.data[1] && args.data[2] == UCMD_WRERR[1]
					&& args.data[3] == UCMD_WRERR[2] && args.data[4] == UCMD_WRERR[3]) {
					wrerrcnt++;
					uint addr = args.data[8];
					addr <<= 8;
					addr |= args.data[7];
					addr <<= 8;
					addr |= args.data[6];
					addr <<= 8;
					addr |= args.data[5];
					// Marks the 32-byte chunk at the reported address with 2.
					wrdone[addr / 32] = 2;
				} else {
					if (args.data[1] == 0x43 && args.data[2] == 0x49 && args.data[3] == 0x4E) {//CIN
						//CIN Rcv64 Send64 #
					} else if (args.data[1] == UCMD_ADC[0] && args.data[2] == UCMD_ADC[1] && args.data[3] == UCMD_ADC[2]) {//ADC
						//ADC 00334E16#
						adc = (args.data[5] << 24) | (args.data[6] << 16) | (args.data[7] << 8) | (args.data[8]);
					} else if (args.data[1] == 0x55 && args.data[2] == 0x50 && args.data[3] == 0x47 && args.data[4] == 0x4F) {//UPGO
						updateready = true;
					}
				}
			}
		}
		/// <summary>
		/// 设备插入事件
		/// </summary>
		private void usb_OnSpecifiedDeviceArrive(object sender, System.EventArgs e) {
			// On arrival the main form shows the connection, and the device is asked at once for
			// the status report decoded above.
			fm.Usb_Status = "Device Connected.";
			fm.label_Usb_Status.BackColor = Color.Green;
			Getdeviceinfo();
		}
		/// <summary>
		/// 设备移除事件
		/// </summary>
		private void usb_onSpecifiedDeviceRemoved(object sender, System.EventArgs e) {
			fm.Usb_Status = "Device Disconnected!";
			fm.FVersion = "";
			fm.Serial = "";
			fm.Pcnt = "";
			fm.label_Usb_Status.BackColor = Color.Red;
			// Clearing updateready makes the next update wait for readiness again after a
			// reconnect.
			updateready = false;
		}

		private void usb_OnDeviceRemoved(object sender, EventArgs e) {
			// Any device change makes the library check again for the configured device, which in
			// turn raises the specified arrival and removal events.
			hid_bloader.CheckDevicePresent();
		}

		private void usb_OnDeviceArrived(object sender, EventArgs e) {
			hid_bloader.CheckDevicePresent();
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private IContainer components;
		private ProgressBar progressBar1;
		private UsbHidPort hid_bloader;
		private Label label_UpdateMsg;


		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			components = new Container();
			progressBar1 = new ProgressBar();
			hid_bloader = new UsbHidPort(components);
			label_UpdateMsg = new Label();
			SuspendLayout();
			// 
			// progressBar1
			// 
			progressBar1.BackColor = SystemColors.Info;
			progressBar1.Dock = DockStyle.Bottom;
			progressBar1.Location = new Point(0, 27);
			progressBar1.Name = "progressBar1";
			progressBar1.Size = new Size(753, 43);
			progressBar1.TabIndex = 0;
			// 
			// hid_bloader
			// 
			hid_bloader.ProductId = 21020;
			hid_bloader.VendorId = 1306;
			hid_bloader.OnSpecifiedDeviceArrived += new EventHandler(usb_OnSpecifiedDeviceArrive);
			hid_bloader.OnSpecifiedDeviceRemoved += new EventHandler(usb_onSpecifiedDeviceRemoved);
			hid_bloader.OnDeviceArrived += new EventHandler(usb_OnDeviceArrived);
			hid_bloader.OnDeviceRemoved += new EventHandler(usb_OnDeviceRemoved);
			hid_bloader.OnDataRecieved += new DataRecievedEventHandler(usb_OnDataRecieved);
			// 
			// label_UpdateMsg
			// 
			label_UpdateMsg.AutoSize = true;
			label_UpdateMsg.BackColor = SystemColors.Window;
			label_UpdateMsg.Dock = DockStyle.Top;
			label_UpdateMsg.Font = new Font("SimSun", 16F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
			label_UpdateMsg.Location = new Point(0, 0);
			label_UpdateMsg.Name = "label_UpdateMsg";
			label_UpdateMsg.Size = new Size(120, 22);
			label_UpdateMsg.TabIndex = 1;
			label_UpdateMsg.Text = "Waiting...";
			// 
			// Form_Update
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			BackColor = SystemColors.Control;
			ClientSize = new Size(753, 70);
			Controls.Add(label_UpdateMsg);
			Controls.Add(progressBar1);
			DoubleBuffered = true;
			FormBorderStyle = FormBorderStyle.None;
			Name = "Form_Update";
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Hide;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Form_Update";
			TopMost = true;
			TransparencyKey = SystemColors.Control;
			ResumeLayout(false);
			PerformLayout();
		}
		#endregion
	}
}
