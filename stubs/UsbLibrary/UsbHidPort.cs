// Stand-in for the UsbLibrary HID component, which drives the Windows HID driver that this host
// does not have. It reaches the device stand-in (stubs/UsbDevice) over TCP at 127.0.0.1, port
// USBHID_PORT (default 5705): the device first sends its vendor and product ids (two bytes each,
// low byte first), then both sides exchange 65-byte reports, byte 0 the report ID.
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace UsbLibrary {
	public delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);

	public class DataRecievedEventArgs : EventArgs {
		public readonly byte[] data;

		public DataRecievedEventArgs(byte[] data) {
			this.data = data;
		}
	}

	/// <summary>
	/// An attached device, open once the port hands it out as its SpecifiedDevice.
	/// </summary>
	public class SpecifiedDevice {
		internal readonly int VendorId, ProductId;
		internal volatile bool gone;
		private readonly NetworkStream stream;

		internal SpecifiedDevice(TcpClient client) {
			stream = client.GetStream();
			byte[] ids = Read(4);
			if (ids == null)
				throw new IOException("The device sent no ids.");
			VendorId = ids[0] | ids[1] << 8;
			ProductId = ids[2] | ids[3] << 8;
		}

		public void SendData(byte[] data) {
			if (gone)
				throw new IOException("The device has been removed.");
			lock (stream)
				stream.Write(data, 0, 65);
		}

		// Input reports come by themselves.
		public void CreateInputReport() { }

		/// <summary>
		/// Reads count bytes; null once the device has gone.
		/// </summary>
		internal byte[] Read(int count) {
			byte[] buf = new byte[count];
			try {
				for (int got = 0, n; got < count; got += n)
					if ((n = stream.Read(buf, got, count - got)) <= 0)
						return null;
			} catch (IOException) {
				return null;
			}
			return buf;
		}
	}

	public class UsbHidPort : Component {
		public int VendorId { get; set; }
		public int ProductId { get; set; }
		public SpecifiedDevice SpecifiedDevice { get; private set; }

		public event EventHandler OnSpecifiedDeviceArrived;
		public event EventHandler OnSpecifiedDeviceRemoved;
		public event EventHandler OnDeviceArrived;
		public event EventHandler OnDeviceRemoved;
		public event DataRecievedEventHandler OnDataRecieved;

		private readonly int port = int.Parse(Environment.GetEnvironmentVariable("USBHID_PORT") ?? "5705");
		private volatile SpecifiedDevice attached;
		private Control form;

		public UsbHidPort(IContainer container) {
			container.Add(this);
		}

		public void RegisterHandle(IntPtr handle) {
			form = Control.FromHandle(handle);
			Attach();
			CheckDevicePresent();
			new Thread(Watch) { IsBackground = true }.Start();
		}

		// On Windows, device-change messages become OnDeviceArrived and OnDeviceRemoved here;
		// this host sends none, and Watch raises them instead.
		public void ParseMessages(ref Message m) { }

		public void CheckDevicePresent() {
			lock (this) {
				SpecifiedDevice device = attached;
				if (device != null && (device.gone || device.VendorId != VendorId || device.ProductId != ProductId))
					device = null;
				if (SpecifiedDevice != null && SpecifiedDevice != device) {
					SpecifiedDevice = null;
					OnSpecifiedDeviceRemoved?.Invoke(this, EventArgs.Empty);
				}
				if (device != null && SpecifiedDevice == null) {
					SpecifiedDevice = device;
					OnSpecifiedDeviceArrived?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		private bool Attach() {
			try {
				attached = new SpecifiedDevice(new TcpClient("127.0.0.1", port));
			} catch (Exception) {
				return false;
			}
			new Thread(Read) { IsBackground = true }.Start(attached);
			return true;
		}

		private void Watch() {
			while (true) {
				Thread.Sleep(500);
				if (attached == null && Attach())
					Raise(OnDeviceArrived);
			}
		}

		private void Read(object device) {
			SpecifiedDevice dev = (SpecifiedDevice)device;
			byte[] report;
			while ((report = dev.Read(65)) != null)
				if (dev == SpecifiedDevice && OnDataRecieved != null)
					OnDataRecieved(this, new DataRecievedEventArgs(report));
			dev.gone = true;
			attached = null;
			Raise(OnDeviceRemoved);
		}

		/// <summary>
		/// Raises a device-change event on the UI thread of the registered form.
		/// </summary>
		private void Raise(EventHandler handler) {
			try {
				form.BeginInvoke(handler, this, EventArgs.Empty);
			} catch (Exception) { }
		}
	}
}
