// Stand-in for the transfer service's REST backend: runs the listener until Enter is pressed.
// Usage: TransferService <port> <storageUrl> [sasToken] [openTelemetryUri]
namespace TransferService
{
	using System;

	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: TransferService <port> <storageUrl> [sasToken] [openTelemetryUri]");
				return 2;
			}

			using var host = new TransferServiceHost(int.Parse(args[0]), args[1], args.Length > 2 ? args[2] : string.Empty, args.Length > 3 ? args[3] : null).Start();
			Console.WriteLine($"transfer service stand-in on {host.BaseAddress}");
			Console.ReadLine();
			return 0;
		}
	}
}
