// Stand-in platform server start: RelativityPlatform.exe <port> <data.json>; runs until stdin closes.
using System;
using System.IO;
using Newtonsoft.Json;

namespace RelativityPlatform
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: RelativityPlatform <port> <data.json>");
				return 2;
			}

			var data = JsonConvert.DeserializeObject<PlatformData>(File.ReadAllText(args[1]));
			using (var server = new PlatformServer(data, int.Parse(args[0])))
			{
				server.Start();
				Console.WriteLine("Platform stand-in on " + server.BaseAddress);
				Console.In.ReadToEnd();
			}

			return 0;
		}
	}
}
