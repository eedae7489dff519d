// Stand-in for the service runtime's stream transport (Relativity.Kepler.Transport): a service
// method that hands back a file returns an IKeplerStream. On the wire the stand-in carries the
// bytes as one base64 string, which KeplerStreamConverter turns back into a stream.
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Relativity.Kepler.Transport
{
	[JsonConverter(typeof(KeplerStreamConverter))]
	public interface IKeplerStream : IDisposable
	{
		Task<Stream> GetStreamAsync();
	}

	public sealed class KeplerStream : IKeplerStream
	{
		private readonly Stream _stream;

		public KeplerStream(Stream stream)
		{
			_stream = stream;
		}

		public Task<Stream> GetStreamAsync()
		{
			return Task.FromResult(_stream);
		}

		public void Dispose()
		{
			_stream.Dispose();
		}
	}

	public sealed class KeplerStreamConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return typeof(IKeplerStream).IsAssignableFrom(objectType);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
			{
				return null;
			}

			var text = (string)reader.Value;
			return new KeplerStream(new MemoryStream(Convert.FromBase64String(text ?? string.Empty)));
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			using (var stream = ((IKeplerStream)value).GetStreamAsync().GetAwaiter().GetResult())
			using (var copy = new MemoryStream())
			{
				stream.CopyTo(copy);
				writer.WriteValue(Convert.ToBase64String(copy.ToArray()));
			}
		}
	}
}
