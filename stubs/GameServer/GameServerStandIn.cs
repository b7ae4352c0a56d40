// Stand-in for the game's API server and the BRIDGE gateway: a plain local HTTP server that prints each
// request's path and what was sent, and answers every path with the sealed {"code":0}. It knows no game rules.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

namespace GameServer
{
	public sealed class GameServerStandIn
	{
		public readonly string url;
		readonly HttpListener listener_ = new HttpListener();
		readonly string key_;

		/// <summary>Listens on 127.0.0.1 on a free port; the key is the shared key the game seals with.</summary>
		public GameServerStandIn(string shared_key)
		{
			key_ = shared_key;
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			url = "http://127.0.0.1:" + port;
			listener_.Prefixes.Add(url + "/");
			listener_.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		void Serve()
		{
			JsonSerializerOptions print = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
			while (true)
			{
				HttpListenerContext context = listener_.GetContext();
				string form = new StreamReader(context.Request.InputStream).ReadToEnd();
				string sent = HttpUtility.ParseQueryString(form)["acaData"];
				try
				{
					// The envelope's "data" is sealed when it is a string (APIBase.AES).
					JsonNode envelope = JsonNode.Parse(sent);
					if (envelope["data"] is JsonValue data && data.TryGetValue(out string text))
						envelope["data"] = JsonNode.Parse(Open(text));
					sent = envelope.ToJsonString(print);
				}
				catch (Exception e)
				{
					sent += " (" + e.Message + ")";
				}
				Console.WriteLine("[game server] " + context.Request.Url.AbsolutePath + " " + sent);
				try
				{
					byte[] body = Encoding.UTF8.GetBytes(Seal("{\"code\":0}"));
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
				catch (Exception)
				{
					// The game gave up on the request (its timeout).
				}
			}
		}

		// AES-128-CBC with PKCS7: the first 16 characters of the key are the IV, the next 16 the key.
		Aes Cipher()
		{
			Aes aes = Aes.Create();
			aes.IV = Encoding.UTF8.GetBytes(key_.Substring(0, 16));
			aes.Key = Encoding.UTF8.GetBytes(key_.Substring(16, 16));
			return aes;
		}

		string Seal(string json)
		{
			using (Aes aes = Cipher())
			{
				byte[] plain = Encoding.UTF8.GetBytes(json);
				return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
			}
		}

		string Open(string base64)
		{
			using (Aes aes = Cipher())
			{
				byte[] sealed_bytes = Convert.FromBase64String(base64);
				return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(sealed_bytes, 0, sealed_bytes.Length));
			}
		}
	}
}
