/*
 * Frames JSON messages on standard input and output: each message is a four-byte little-endian
 * length followed by that many UTF-8 bytes. watchSTDIN reads frames in a loop and raises
 * onCmdReceived with each parsed object. At end of input it raises the event once with null and
 * stops. WriteStdOUT writes replies in the same framing and flushes them at once.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace libInterface
{
	internal class stdioWatcher
	{
		/// <summary>
		/// The loop checks this only between messages, because ReadStdIN blocks until the next
		/// frame arrives.
		/// </summary>
		public bool stopThread;

		public event EventHandler<JObject> onCmdReceived;

		private static int le2int(byte[] data)
		{
			// Little-endian decode: bytes 0x2C 0x01 0x00 0x00 give 0x12C, which is 300. int2le
			// reverses this.
			return data[3] << 24 | data[2] << 16 | data[1] << 8 | data[0];
		}

		private static byte[] int2le(int data)
		{
			return new byte[] { (byte)data, (byte)((data >> 8) & 0xFF), (byte)((data >> 16) & 0xFF), (byte)((data >> 24) & 0xFF) };
		}

		public static char[] ReadStdIN()
		{
			byte[] buffer = new byte[8192];
			Stream stdin = Console.OpenStandardInput(buffer.Length);
			Console.SetIn(new StreamReader(stdin, Console.InputEncoding, false, buffer.Length));

			byte[] lengthBytes = new byte[4];
			// A read of zero bytes means standard input has ended, and null signals that to the
			// caller.
			if (stdin.Read(lengthBytes, 0, 4) == 0)
			{
				return null;
			}

			byte[] messageBytes = new byte[le2int(lengthBytes)];
			int read = 0;
			// A stream read may return fewer bytes than asked, so it loops. If input ends early,
			// only the bytes already read are decoded.
			while (read < messageBytes.Length)
			{
				int count = stdin.Read(messageBytes, read, messageBytes.Length - read);
				if (count == 0)
					break;
				read += count;
			}
			return Encoding.UTF8.GetChars(messageBytes, 0, read);
		}

		public static void WriteStdOUT(JObject jData)
		{
			byte[] message = Encoding.UTF8.GetBytes(jData.ToString(Formatting.None));
			byte[] length = int2le(message.Length);

			Stream stdout = Console.OpenStandardOutput();
			stdout.Write(length, 0, length.Length);
			stdout.Write(message, 0, message.Length);
			stdout.Flush();
		}

		public void watchSTDIN()
		{
			try
			{
				// Any exception, including a JSON parse failure, leaves this loop and ends the
				// watch without an event.
				while (!stopThread)
				{
					char[] message = ReadStdIN();
					if (message == null)
					{
						stopThread = true;
						onCmdReceived(this, null);
					}
					else
					{
						onCmdReceived?.Invoke(this, JObject.Parse(new string(message)));
					}
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception)
			{
			}
		}
	}
}
