// Stand-in for the update server that the launcher asks for its version list
// (http://spotnet.downloadsite.example/data2); it is not that server. It listens on
// 127.0.0.1 only and answers GET /data2 with the list built from its arguments,
// encrypted as Form1.DecryptRJ256 decrypts it. Run it with Mono, reach it through
// http_proxy=http://127.0.0.1:PORT.
// Usage: mono UpdateServer.exe PORT NAME=VERSION [NAME=VERSION ...]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace UpdateServer
{
	static class Program
	{
		static void Main(string[] args) {
			TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
			listener.Start();
			Console.WriteLine("Listening on 127.0.0.1:" + args[0]);
			while (true) {
				using (TcpClient client = listener.AcceptTcpClient()) {
					NetworkStream stream = client.GetStream();
					StreamReader reader = new StreamReader(stream, Encoding.ASCII);
					//een proxy-verzoek noemt de hele URL, een gewoon verzoek alleen het pad
					string[] requestLine = (reader.ReadLine() ?? "").Split(' ');
					while (!string.IsNullOrEmpty(reader.ReadLine())) { }
					string status = "404 Not Found";
					string body = "";
					if (requestLine.Length > 1 && requestLine[0] == "GET" && new Uri(new Uri("http://localhost"), requestLine[1]).AbsolutePath == "/data2") {
						status = "200 OK";
						body = EncryptRJ256("REPLACE_WITH_32_CHARACTER_KEY___", "REPLACE_WITH_32_CHARACTER_IV____", VersionList(args));
					}
					byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.0 " + status + "\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
					stream.Write(answer, 0, answer.Length);
				}
			}
		}

		//<data> met een <program> per NAME=VERSION
		static string VersionList(string[] args) {
			StringBuilder list = new StringBuilder("<data>");
			for (int i = 1; i < args.Length; i++) {
				string[] pair = args[i].Split(new char[] { '=' }, 2);
				list.Append("<program><name>" + pair[0] + "</name><version>" + pair[1] + "</version></program>");
			}
			return list.Append("</data>").ToString();
		}

		//Rijndael met 256-bit key en blok, CBC, opgevuld met nullen, ASCII; uitvoer als base64
		static string EncryptRJ256(string key, string iv, string text) {
			RijndaelManaged rijndael = new RijndaelManaged();
			rijndael.Padding = PaddingMode.Zeros;
			rijndael.Mode = CipherMode.CBC;
			rijndael.KeySize = 256;
			rijndael.BlockSize = 256;
			ICryptoTransform encryptor = rijndael.CreateEncryptor(Encoding.ASCII.GetBytes(key), Encoding.ASCII.GetBytes(iv));
			byte[] plain = Encoding.ASCII.GetBytes(text);
			return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
		}
	}
}
