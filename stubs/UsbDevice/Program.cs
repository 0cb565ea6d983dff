// Stand-in for the USB HID device that NewUpdater shows and updates: started, it is plugged in;
// stopped, unplugged. It listens on 127.0.0.1, port USBHID_PORT (default 5705), for one host at a
// time, tells the host its vendor and product ids, then answers the host's 65-byte reports.
// Options: --flash FILE --serial HEX --version TEXT --pcnt N --errcount N --overcount N --pid N
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace UsbDevice {
	static class Program {
		static void Main(string[] args) {
			Dictionary<string, string> opt = new Dictionary<string, string> {
				{ "--flash", "flash.bin" }, { "--serial", "0" }, { "--version", "" },
				{ "--pcnt", "0" }, { "--errcount", "0" }, { "--overcount", "0" }, { "--pid", "21020" } };
			for (int a = 0; a + 1 < args.Length; a += 2)
				opt[args[a]] = args[a + 1];
			int pid = int.Parse(opt["--pid"]);
			// The answer to ACKCAL. ADC value (bytes 5..8) stays 0; serial big-endian, counters
			// little-endian, version at most 19 bytes.
			byte[] status = new byte[65];
			Put(status, 1, "ADC5");
			Put(status, 9, "READYSER");
			byte[] serial = BitConverter.GetBytes(Convert.ToUInt32(opt["--serial"], 16));
			Array.Reverse(serial);
			serial.CopyTo(status, 17);
			Put(status, 21, "DT" + opt["--version"].Substring(0, Math.Min(19, opt["--version"].Length)));
			Put(status, 42, "LOG");
			BitConverter.GetBytes(uint.Parse(opt["--pcnt"])).CopyTo(status, 46);
			BitConverter.GetBytes(uint.Parse(opt["--errcount"])).CopyTo(status, 50);
			BitConverter.GetBytes(uint.Parse(opt["--overcount"])).CopyTo(status, 54);
			MemoryStream flash = new MemoryStream();
			byte[] key = new byte[32];
			TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(Environment.GetEnvironmentVariable("USBHID_PORT") ?? "5705"));
			while (true) {
				listener.Start();
				using (TcpClient client = listener.AcceptTcpClient()) {
					listener.Stop();
					Console.WriteLine("Host connected.");
					Stream host = client.GetStream();
					host.Write(new byte[] { 1306 & 0xff, 1306 >> 8, (byte)pid, (byte)(pid >> 8) }, 0, 4);
					byte[] report;
					while ((report = Read(host)) != null) {
						string cmd = Encoding.ASCII.GetString(report, 1, 8);
						byte[] answer = new byte[65];
						if (cmd.StartsWith("ACKCAL")) {
							answer = status;
							Console.WriteLine("ACKCAL: sent the status.");
						} else if (cmd == "NEEDUPDA") {
							flash = new MemoryStream();
							Put(answer, 1, "UPGO");
							Console.WriteLine("NEEDUPDA: in update mode, flash erased.");
						} else if (cmd.StartsWith("KEY:")) {
							Array.Copy(report, 5, key, 0, 32);
							Put(answer, 1, "KEY:");
							Console.WriteLine("KEY: kept the key.");
						} else if (cmd.StartsWith("WRAP")) {
							uint offset = BitConverter.ToUInt32(report, 5), checksum = BitConverter.ToUInt32(report, 9);
							byte[] data = new byte[report[13] * 64];
							bool whole = true;
							for (int g = 0; g < report[13]; g++) {
								byte[] chunk = Read(host);
								whole &= chunk != null && chunk[0] == g;
								if (chunk != null)
									Array.Copy(chunk, 1, data, g * 64, 64);
							}
							uint sum = 0;
							for (int w = 0; w < data.Length; w += 4)
								sum += BitConverter.ToUInt32(data, w);
							if (!whole || sum != checksum) {
								Console.WriteLine("WRAP {0}: block rejected.", offset);
								continue;
							}
							flash.Position = offset;
							flash.Write(data, 0, data.Length);
							Array.Copy(report, 1, answer, 1, 8);
							Put(answer, 9, "OK");
							Console.WriteLine("WRAP {0}: wrote {1} bytes.", offset, data.Length);
						} else if (cmd == "DONEDONE") {
							File.WriteAllBytes(opt["--flash"], flash.ToArray());
							File.WriteAllBytes(opt["--flash"] + ".key", key);
							Console.WriteLine("DONEDONE: wrote {0} bytes of flash to {1} and the key to {1}.key.", flash.Length, opt["--flash"]);
							continue;
						} else {
							Console.WriteLine("Unknown report: {0}", cmd);
							continue;
						}
						host.Write(answer, 0, 65);
					}
					Console.WriteLine("Host disconnected.");
				}
			}
		}

		static void Put(byte[] report, int at, string text) {
			Encoding.ASCII.GetBytes(text, 0, text.Length, report, at);
		}

		/// <summary>
		/// Reads one 65-byte report; null once the host has gone.
		/// </summary>
		static byte[] Read(Stream host) {
			byte[] report = new byte[65];
			try {
				for (int got = 0, n; got < 65; got += n)
					if ((n = host.Read(report, got, 65 - got)) <= 0)
						return null;
			} catch (IOException) {
				return null;
			}
			return report;
		}
	}
}
