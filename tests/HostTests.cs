/*
 * Runs the host as a separate mono process and checks its exit code and printed output. Each test
 * gets a fresh temporary folder, because xUnit builds a new class instance per test. The first Run
 * in a test copies in the host, the plug-in and the template. Later runs reuse that folder, so the
 * built library and any template edits carry over. The tests rewrite the template and its file
 * times to see when the library is rebuilt or reused, and which failures stop the host.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
	public class HostTests
	{
		/// <summary>
		/// Text the host prints after each method name, leading space included.
		/// </summary>
		private const string _names = " IND_Overlay_With_Widening_Lane cdadc0f11a9d4d0492340e1ce78f51e9 13.5.131.0";
		private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		private string Library => Path.Combine(_folder, "cdadc0f11a9d4d0492340e1ce78f51e9_Proxy.dll");
		private string Template => Path.Combine(_folder, "ProxyDllTemplate.tpl");

		// On its first call copies the host, the plug-in and the template into this test's own folder; then starts the host there.
		private (int Code, string Output) Run()
		{
			// Once Host.exe is present the folder is treated as set up, so later runs keep earlier
			// changes.
			if (!File.Exists(Path.Combine(_folder, "Host.exe")))
			{
				foreach (string file in new[] { "Host.exe", "Subassembly.dll", "ProxyDllTemplate.tpl" })
				{
					File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_folder, file));
				}
			}
			var start = new ProcessStartInfo("mono", "Host.exe") { WorkingDirectory = _folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (Process host = Process.Start(start))
			{
				// Output is all of stdout followed by all of stderr.
				string output = host.StandardOutput.ReadToEnd() + host.StandardError.ReadToEnd();
				host.WaitForExit();
				return (host.ExitCode, output);
			}
		}

		[Fact]
		public void FirstStartCompilesTheProxyAndForwardsEachCall()
		{
			var run = Run();
			Assert.Equal(0, run.Code);
			string[] methods = { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" };
			// Expects the four names in call order, each followed by _names and a newline.
			Assert.Equal(string.Concat(methods.Select(method => method + _names + Environment.NewLine)), run.Output);
			Assert.True(File.Exists(Library));
		}

		[Fact]
		public void LibraryIsReusedUntilTheTemplateIsStrictlyNewer()
		{
			Run();
			// Turns the template's "Draw" literal into "Redrawn", so the output shows which
			// template the library came from.
			File.WriteAllText(Template, File.ReadAllText(Template).Replace("\"Draw\"", "\"Redrawn\""));
			DateTime time = new DateTime(2026, 1, 1);
			File.SetLastWriteTime(Library, time);
			// Equal times must keep the old library.
			File.SetLastWriteTime(Template, time);
			Assert.Contains("Draw" + _names, Run().Output);
			// One minute newer forces a rebuild.
			File.SetLastWriteTime(Template, time.AddMinutes(1));
			Assert.Contains("Redrawn" + _names, Run().Output);
			File.Delete(Template);
			// With no template, the existing library is still used.
			Assert.Contains("Redrawn" + _names, Run().Output);
		}

		[Fact]
		public void FailedCompileAndMissingTemplateStopTheHost()
		{
			Run();
			File.WriteAllText(Template, "not C#");
			// The broken template is made newer so a rebuild is attempted.
			File.SetLastWriteTime(Template, File.GetLastWriteTime(Library).AddMinutes(1));
			var broken = Run();
			Assert.NotEqual(0, broken.Code);
			Assert.Contains("TypeInitializationException", broken.Output);
			Assert.False(File.Exists(Library));

			File.Delete(Template);
			// Now neither a template nor a library exists.
			var bare = Run();
			Assert.NotEqual(0, bare.Code);
			Assert.Contains("FileNotFoundException", bare.Output);
		}
	}
}
