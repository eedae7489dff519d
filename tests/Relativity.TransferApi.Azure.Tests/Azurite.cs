using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Azure.Tests
{
	/// <summary>
	/// Runs the Azurite blob emulator (npm package azurite) on 127.0.0.1 with a free port and a
	/// fresh account for the tests that share it, and stops it afterwards. azurite-blob is looked up
	/// on PATH (installed by .ci/run). The 045 tests compile this file too: their account name is
	/// the one .ci/run's /etc/hosts lines address by host.
	/// </summary>
	public sealed class Azurite : IDisposable
	{
		private readonly Process _process;
		private readonly string _location = Path.Combine(Path.GetTempPath(), "azurite-" + Guid.NewGuid().ToString("N"));

		public Azurite()
		{
			AccountKey = Convert.ToBase64String(Enumerable.Range(0, 64).Select(i => (byte)(i * 7 + 3)).ToArray());
			Directory.CreateDirectory(_location);
			var start = new ProcessStartInfo(Find("azurite-blob"),
				$"--blobHost 127.0.0.1 --blobPort 0 --location \"{_location}\" --skipApiVersionCheck --loose --disableTelemetry")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			start.EnvironmentVariables["AZURITE_ACCOUNTS"] = $"{AccountName}:{AccountKey}";
			var listening = new TaskCompletionSource<Uri>();
			var output = new StringBuilder();
			_process = new Process { StartInfo = start };
			_process.OutputDataReceived += (sender, e) =>
			{
				Match match = Regex.Match(e.Data ?? string.Empty, @"listens on (http://127\.0\.0\.1:\d+)");
				if (match.Success)
				{
					listening.TrySetResult(new Uri(match.Groups[1].Value + "/" + AccountName));
				}
			};
			_process.ErrorDataReceived += (sender, e) =>
			{
				lock (output)
				{
					output.AppendLine(e.Data);
				}
			};
			_process.Start();
			_process.BeginOutputReadLine();
			_process.BeginErrorReadLine();
			if (!listening.Task.Wait(TimeSpan.FromSeconds(60)))
			{
				Dispose();
				throw new InvalidOperationException("Azurite did not start: " + output);
			}

			AccountUri = listening.Task.Result;
		}

		public string AccountName => "callaro";

		public string AccountKey { get; }

		public Uri AccountUri { get; }

		public void Dispose()
		{
			try
			{
				if (!_process.HasExited)
				{
					_process.Kill();
					_process.WaitForExit(10000);
				}
			}
			catch (InvalidOperationException)
			{
			}

			try
			{
				Directory.Delete(_location, true);
			}
			catch (IOException)
			{
			}
		}

		private static string Find(string name)
		{
			foreach (string dir in (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator))
			{
				string path = Path.Combine(dir, name);
				if (File.Exists(path))
				{
					return path;
				}
			}

			throw new FileNotFoundException(name + " is not on PATH (npm install -g azurite)");
		}
	}
}
