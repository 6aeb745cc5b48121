using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;

namespace YourFileLinker.Tests
{
	/// <summary>
	/// Runs stubs/site_proxy.py over a temporary folder of pages that the test writes, and points
	/// this process's web requests at it.
	/// </summary>
	sealed class SiteStub : IDisposable
	{
		public readonly string Folder = TestSupport.TempDir();
		public readonly string Proxy;
		readonly Process proc;

		public SiteStub()
		{
			// Port 0 lets the proxy pick a free port; it prints a first line whose last word is
			// that port.
			ProcessStartInfo psi = new ProcessStartInfo("python3", "\"" + TestSupport.RepoFile("stubs/site_proxy.py") + "\" 0 \"" + Folder + "\"");
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			proc = Process.Start(psi);
			string[] line = proc.StandardOutput.ReadLine().Split(' ');
			Proxy = "http://127.0.0.1:" + line[line.Length - 1];
			// Every WebRequest in this process that uses the default proxy now goes to the stub,
			// so the sites' hosts need not resolve.
			WebRequest.DefaultWebProxy = new WebProxy(Proxy);
		}

		public void Page(string url, byte[] data)
		{
			Uri uri = new Uri(url);
			// A path ending in '/' is stored as index.html, and the query is part of the file
			// name, so requested URLs must match it exactly.
			string path = uri.AbsolutePath.EndsWith("/") ? uri.AbsolutePath + "index.html" : uri.AbsolutePath;
			string file = Path.Combine(Folder, uri.Host) + path + uri.Query;
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllBytes(file, data);
		}

		public void Page(string url, string text, string charSet = "Shift_JIS")
		{
			Page(url, Encoding.GetEncoding(charSet).GetBytes(text));
		}

		public void Dispose()
		{
			proc.Kill();
		}
	}
}
