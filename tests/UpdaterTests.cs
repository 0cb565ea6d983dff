using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace NewUpdater.Tests {
	/// <summary>
	/// Form_Main and Form_Update as the program joins them, with the device stand-in as their peer.
	/// The tests step around the file dialogs (StartUpdate) and close the message boxes.
	/// </summary>
	public class UpdaterTests : IDisposable {
		private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		private readonly string flash;
		private Process device;
		private Form_Main fm;
		private Form fu;

		public UpdaterTests() {
			Directory.CreateDirectory(dir);
			flash = Path.Combine(dir, "flash.bin");
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			Environment.SetEnvironmentVariable("USBHID_PORT", ((IPEndPoint)free.LocalEndpoint).Port.ToString());
			free.Stop();
		}

		public void Dispose() {
			if (device != null && !device.HasExited)
				device.Kill();
			fm.Invoke(new MethodInvoker(() => { fu.Close(); fm.Close(); }));
			Directory.Delete(dir, true);
		}

		private void PlugDevice() {
			device = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UsbDevice.exe")
				+ " --flash " + flash + " --serial 1A2B3C4D --version V2.15 --pcnt 1234 --errcount 5 --overcount 2") { UseShellExecute = false });
		}

		private void StartMain() {
			ManualResetEvent shown = new ManualResetEvent(false);
			Thread ui = new Thread(() => {
				fm = new Form_Main();
				fm.Shown += delegate { shown.Set(); };
				Application.Run(fm);
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.IsBackground = true;
			ui.Start();
			shown.WaitOne();
			fu = (Form)typeof(Form_Main).GetField("form_update", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fm);
		}

		private string Label(string name) {
			return ((string)fm.Invoke(new Func<string>(() => fm.Controls[name].Text))).TrimEnd('\0');
		}

		private static void WaitFor(Func<bool> done) {
			for (int i = 0; i < 150 && !done(); i++)
				Thread.Sleep(100);
		}

		private void WaitForLabel(string name, string text) {
			WaitFor(() => Label(name) == text);
			Assert.Equal(text, Label(name));
		}

		private static byte[] Bytes(int count) {
			byte[] bytes = new byte[count];
			new Random().NextBytes(bytes);
			return bytes;
		}

		private void StartUpdate(byte[] firmware, byte[] key) {
			File.WriteAllBytes(Path.Combine(dir, "fw"), firmware);
			File.WriteAllBytes(Path.Combine(dir, "key"), key);
			fm.Invoke(new MethodInvoker(() => fm.StartUpdate(Path.Combine(dir, "fw"), Path.Combine(dir, "key"))));
		}

		// Hands a report to the update window as its HID port does, on the UI thread.
		private void Receive(byte[] report) {
			MethodInfo received = typeof(Form_Update).GetMethod("usb_OnDataRecieved", BindingFlags.NonPublic | BindingFlags.Instance);
			fu.Invoke(new MethodInvoker(() => received.Invoke(fu, new object[] { null, new UsbLibrary.DataRecievedEventArgs(report) })));
		}

		private static void CloseBox(string caption) {
			Form box = null;
			WaitFor(() => (box = Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(f => f.Text == caption)) != null);
			box.Invoke(new MethodInvoker(box.Close));
		}

		// An ended update enables the main window again and hides the update window.
		private void WaitForUpdateEnd() {
			WaitFor(() => fm.Enabled);
			Assert.True(fm.Enabled);
			Assert.False(fu.Visible);
		}

		private void UpdateAndCheckFlash(byte[] firmware, byte[] key) {
			File.Delete(flash);
			StartUpdate(firmware, key);
			CloseBox("Done");
			WaitForUpdateEnd();
			WaitFor(() => File.Exists(flash + ".key"));
			// The firmware goes in whole 64-byte reports, the last one padded with zeros.
			Array.Resize(ref firmware, (firmware.Length + 63) / 64 * 64);
			Assert.Equal(firmware, File.ReadAllBytes(flash));
			Assert.Equal(key, File.ReadAllBytes(flash + ".key"));
		}

		[Fact]
		public void AttachedDeviceShowsItsInfo() {
			PlugDevice();
			StartMain();
			WaitForLabel("label_Usb_Status", "Device Connected.");
			Assert.Equal(Color.Green, fm.label_Usb_Status.BackColor);
			WaitForLabel("label_Serial", "Serial: 1A2B3C4D");
			Assert.Equal("Version: V2.15", Label("label_FVersion"));
			Assert.Equal("Pcnt: 1234", Label("label_Pcnt"));
			Assert.Equal("Errcount: 5", Label("label_Errcount"));
			Assert.Equal("Overcount: 2", Label("label_Overcount"));
		}

		[Fact]
		public void RemovedDeviceIsCleared() {
			StartMain();
			PlugDevice();
			WaitForLabel("label_Serial", "Serial: 1A2B3C4D");
			device.Kill();
			WaitForLabel("label_Usb_Status", "Device Disconnected!");
			Assert.Equal(Color.Red, fm.label_Usb_Status.BackColor);
			Assert.Equal("Version: ", Label("label_FVersion"));
			Assert.Equal("Serial: ", Label("label_Serial"));
			Assert.Equal("Pcnt: ", Label("label_Pcnt"));
		}

		[Fact]
		public void UpdateWritesFirmwareAndKey() {
			PlugDevice();
			StartMain();
			WaitForLabel("label_Usb_Status", "Device Connected.");
			// The update disables and enables the main window on its own thread.
			bool offThread = false;
			fm.EnabledChanged += delegate { offThread |= fm.InvokeRequired; };
			// Two full 512-byte blocks and a last one of three 64-byte reports.
			UpdateAndCheckFlash(Bytes(1216), Bytes(32));
			// A second update in the same run gets a fresh thread.
			UpdateAndCheckFlash(Bytes(1024), Bytes(32));
			// A last block of 488 bytes, not a whole number of reports.
			UpdateAndCheckFlash(Bytes(1000), Bytes(32));
			Assert.False(offThread);
		}

		[Fact]
		public void DeviceReportsAreTaken() {
			StartMain();
			// Read-back data for address 32256, low byte first, moves the progress bar to 50%.
			byte[] report = new byte[65];
			Encoding.ASCII.GetBytes("RDAP").CopyTo(report, 1);
			BitConverter.GetBytes(32256).CopyTo(report, 5);
			Receive(report);
			Assert.Equal(50, ((ProgressBar)fu.Controls["progressBar1"]).Value);
			// A write error report at the same address is taken without an exception.
			Encoding.ASCII.GetBytes("WERR").CopyTo(report, 1);
			Receive(report);
		}

		[Fact]
		public void UpdateWithoutDeviceSaysSo() {
			StartMain();
			Assert.Equal("No device connected.", Label("label_Usb_Status"));
			StartUpdate(Bytes(512), Bytes(32));
			CloseBox("Error");
			WaitForUpdateEnd();
		}
	}
}
