/*
 * Performs one blocking form-encoded POST with HttpWebRequest: a constructor creates the request
 * and stores the body, and Request writes it, reads the whole response as UTF-8 into text and
 * bytes, and records a WebException in error instead of throwing. Request installs the
 * process-wide certificate callback only if none is set, and resets it to null afterwards, which
 * affects every other request using ServicePointManager.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using UnityEngine;

public class WWWClient : System.IDisposable
{
	/// <summary>
	/// HttpWebRequest reads both Timeout and ReadWriteTimeout in milliseconds.
	/// </summary>
	public const int Timeout = 5000000;

	public const string ReqMethodPOST = "POST";

	public string text { get; private set; }
	public byte[] bytes { get; private set; }
	public string error { get; private set; }

	private HttpWebRequest req;
	private byte[] post_data;

	// 接続先アドレス.
	private string address = string.Empty;

	public WWWClient(string address, WWWForm post)
	{
		req = (HttpWebRequest)WebRequest.Create(address);
		req.Method = ReqMethodPOST;
		req.ReadWriteTimeout = Timeout;
		req.Timeout = Timeout;
		req.ContentType = "application/x-www-form-urlencoded";
		SetPostParam(post);
	}

	public WWWClient(string address, Dictionary<string, string> post)
	{
		req = (HttpWebRequest)WebRequest.Create(address);
		req.Method = ReqMethodPOST;
		req.ReadWriteTimeout = Timeout;
		req.Timeout = Timeout;
		req.ContentType = "application/x-www-form-urlencoded";
		SetPostParam(post);
	}

	public WWWClient(string address, byte[] post)
	{
		req = (HttpWebRequest)WebRequest.Create(address);
		req.Method = ReqMethodPOST;
		req.ReadWriteTimeout = Timeout;
		req.Timeout = Timeout;
		req.ContentType = "application/x-www-form-urlencoded";
		SetPostParam(post);
	}

	public void SetPostParam(Dictionary<string, string> table)
	{
		string store = string.Empty;
		foreach (string key in table.Keys)
		{
			// Each pair is written as key=value followed by " &", with keys and values as given,
			// so a:1 and b:2 become "a=1 &b=2 &" in dictionary order.
			store += string.Format("{0}={1} &", key, table[key]);
		}
		// ContentLength must match the bytes Request later writes.
		post_data = Encoding.ASCII.GetBytes(store);
		req.ContentLength = (long)post_data.Length;
	}

	public void SetPostParam(WWWForm table)
	{
		SetPostParam(table.data);
	}

	public void SetPostParam(byte[] table)
	{
		post_data = table;
		req.ContentLength = (long)table.Length;
	}

	private static RemoteCertificateValidationCallback bmo;

	public void Request()
	{
		// SSL/TLS 証明書の検証.
		if (ServicePointManager.ServerCertificateValidationCallback == null)
		{
			// Accepts a server certificate only when the platform reports no policy errors.
			ServicePointManager.ServerCertificateValidationCallback =
				delegate (
					System.Object sender,
					X509Certificate certificate,
					X509Chain chain,
					SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == SslPolicyErrors.None; };
		}
		try
		{
			using (var stream = req.GetRequestStream())
			{
				stream.Write(post_data, 0, post_data.Length);
				stream.Close();
			}

			// 処理結果に対する処理を実施.
			using (var wr = req.GetResponse())
			using (var response_stream = wr.GetResponseStream())
			using (var reader = new System.IO.StreamReader(response_stream, Encoding.UTF8))
			{
				this.text = reader.ReadToEnd();
				// bytes is re-encoded from the decoded text, not taken from the raw response body.
				this.bytes = Encoding.UTF8.GetBytes(text);
				wr.Close();
				reader.Close();
				response_stream.Close();
			}
		}
		catch (WebException webEx)
		{
			// For an HTTP error status a response object exists, so its code and description are
			// logged together with its URI.
			if (webEx.Status == WebExceptionStatus.ProtocolError)
			{
				HttpWebResponse response = (HttpWebResponse)webEx.Response;

				error = string.Format("{0}:{1}", response.StatusCode, response.StatusDescription);
				Debug.LogError(response.ResponseUri);
				Debug.LogError(error);
			}
			else
			{
				error = webEx.Message;
				Debug.LogError(error);
			}

		}

		// Reached after a normal finish or a caught WebException; any other exception skips this
		// reset.
		ServicePointManager.ServerCertificateValidationCallback = null;

	}
#region interface member.
	public void Dispose()
	{
		post_data = null;
		req = null;
	}
#endregion
}
