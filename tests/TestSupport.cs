using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace YourFileLinker.Tests
{
	/// <summary>
	/// Test helpers: the built programs' folder, private members of the forms, and a hand that
	/// answers the modal dialogs the program opens on the UI thread.
	/// </summary>
	static class TestSupport
	{
		public static string BinFile(string name)
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "bin", name)))
				dir = Path.GetDirectoryName(dir);
			return Path.Combine(dir, "bin", name);
		}

		public static string RepoFile(string name)
		{
			return Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(BinFile("YFLSpooler.exe"))), name);
		}

		public static string TempDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "yfl" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		const BindingFlags ALL = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		public static T Get<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, ALL).GetValue(o);
		}

		public static void Set(object o, string name, object value)
		{
			o.GetType().GetField(name, ALL).SetValue(o, value);
		}

		public static object Call(object o, string name, params object[] args)
		{
			return o.GetType().GetMethod(name, ALL).Invoke(o, args);
		}

		/// <summary>
		/// Runs action while every modal dialog that opens is handed to answer once; returns the
		/// dialogs' captions in order. Message boxes are answered by setting their DialogResult.
		/// </summary>
		public static List<string> WithDialogs(Action action, Action<Form> answer)
		{
			List<string> seen = new List<string>();
			HashSet<Form> done = new HashSet<Form>();
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate {
				foreach (Form f in new List<Form>(EnumForms())) {
					if (!f.Modal || !f.Visible || done.Contains(f)) continue;
					done.Add(f);
					seen.Add(f.Text);
					Form form = f;
					// 別のメッセージで答える: 答えが開くダイアログにも Tick が届くように
					f.BeginInvoke((MethodInvoker)delegate { answer(form); });
				}
			};
			timer.Start();
			try { action(); }
			finally { timer.Stop(); timer.Dispose(); }
			return seen;
		}

		static IEnumerable<Form> EnumForms()
		{
			foreach (Form f in Application.OpenForms) yield return f;
		}

		public static void Press(Form f, DialogResult result)
		{
			f.DialogResult = result;
		}

		/// <summary>OK buttons already shown when the last program was started: dialogs of this process that its tests have closed stay mapped until it next runs its queue.</summary>
		static string[] okBefore = new string[0];

		static string[] OkWindows()
		{
			return XDoTool("search --onlyvisible --name ^OK$").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>Starts a program of bin/ copied alone into dir, under mono, as a browser would.</summary>
		public static Process Start(string dir, string exe, string proxy, params string[] args)
		{
			okBefore = OkWindows();
			File.Copy(BinFile(exe), Path.Combine(dir, exe), true);
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")));
			psi.WorkingDirectory = dir;
			psi.UseShellExecute = false;
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			psi.EnvironmentVariables["HOME"] = dir;	// Mono のレジストリもこのフォルダに
			if (proxy != null) psi.EnvironmentVariables["http_proxy"] = proxy;
			return Process.Start(psi);
		}

		public static string XDoTool(string args)
		{
			ProcessStartInfo psi = new ProcessStartInfo("xdotool", args);
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			using (Process p = Process.Start(psi)) {
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output.Trim();
			}
		}

		/// <summary>Clicks the OK button of each dialog another process shows, until it exits; returns the count.</summary>
		public static int ClickOkUntilExit(Process proc, int seconds = 60)
		{
			int clicks = 0;
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!proc.WaitForExit(300)) {
				Assert(DateTime.Now < end, "the program did not end");
				if (ClickOk(proc, 0)) clicks++;
			}
			return clicks;
		}

		/// <summary>Clicks the OK button of the next dialog another process shows; false when none shows in time.</summary>
		public static bool ClickOk(Process proc, int seconds = 30)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			string w;
			while ((w = Array.Find(OkWindows(), x => Array.IndexOf(okBefore, x) < 0)) == null) {
				if (proc.HasExited || DateTime.Now > end) return false;
				System.Threading.Thread.Sleep(300);
			}
			XDoTool("mousemove --window " + w + " 5 5 click 1");
			end = DateTime.Now.AddSeconds(10);
			while (!proc.HasExited && Array.IndexOf(OkWindows(), w) >= 0) {
				Assert(DateTime.Now < end, "the dialog did not close");
				System.Threading.Thread.Sleep(100);
			}
			return true;
		}

		static void Assert(bool cond, string message)
		{
			if (!cond) throw new Exception(message);
		}

		/// <summary>Runs the UI thread's queue until cond holds or the time is up.</summary>
		public static bool Pump(Func<bool> cond, int millis = 10000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(millis);
			while (!cond()) {
				if (DateTime.Now > end) return false;
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
			return true;
		}
	}
}
