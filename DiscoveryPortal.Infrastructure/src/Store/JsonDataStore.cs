/*
 * Persists typed values in one JSON file whose root object holds plain entries and named
 * collections of entries, with each value serialized through the injected converter. Every public
 * operation takes the mutex from the lock manager and parses the whole file into a JsonDocument.
 * Writes then rebuild a new root object in memory and copy it to a temporary file, which is moved
 * over the store file. Each call reopens the file, so nothing is cached between calls and the file
 * on disk is the only shared state.
 */
using VELMELIA.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace DiscoveryPortal.Infrastructure.Store;

internal class JsonDataStore : IDataStore {
	/// <summary>
	/// Lets the store file contain comments; they are skipped on parse and so are not carried into
	/// rewritten output.
	/// </summary>
	private static readonly JsonDocumentOptions documentOptions = new JsonDocumentOptions {
		CommentHandling = JsonCommentHandling.Skip
	};
	private static readonly JsonWriterOptions writerOptions = new JsonWriterOptions {
		Indented = true
	};

	private readonly Common.IJsonConvert jsonConvert;
	private readonly LockManager lockManager;
	private readonly Common.FilePath storeFile;

	public JsonDataStore(Common.FilePath storeFile, LockManager lockManager, Common.IJsonConvert jsonConvert) {
		this.storeFile = storeFile;
		this.lockManager = lockManager;
		this.jsonConvert = jsonConvert;

		// The directory must exist before Write places its temporary file beside the store file.
		storeFile.Directory.EnsureExists();
	}

	#region IDataStore

	public void Delete(IDataStoreKey key) {
		using (lockManager.Lock()) {
			try {
				using var document = OpenJsonDocument();

				using var output = RemoveKey(document, key);

				Write(output, storeFile);
			} catch (Exception exception) {
				Log.Error($"Failed to write '{key}', error {exception.ToLogMessage()}");
			}
		}
	}

	public virtual IReadOnlyCollection<KeyValuePair<IDataStoreKey, T>> GetCollection<T>(string collectionKey) where T : class {
		if (string.IsNullOrWhiteSpace(collectionKey)) {
			throw new ArgumentNullException("collectionKey");
		}

		using (lockManager.Lock()) {
			var dict = new Dictionary<IDataStoreKey, T>();

			try {
				using var document = OpenJsonDocument();

				// A missing collection yields an empty result rather than an error.
				if (!document.RootElement.TryGetProperty(collectionKey, out var collection)) {
					return dict;
				}

				foreach (var entry in collection.EnumerateObject()) {
					// Each property name inside the collection object becomes a key paired with
					// the collection name.
					IDataStoreKey key = new GenericKey(collectionKey, entry.Name);
					var value = jsonConvert.Deserialize<T>(entry.Value.GetRawText());

					dict.Add(key, value);
				}
			} catch (Exception exception) {
				Log.Error($"Failed to read collection '{collectionKey}', error {exception.ToLogMessage()}");
				throw;
			}

			return dict;
		}
	}

	public virtual T Read<T>(IDataStoreKey key) where T : class {
		using (lockManager.Lock()) {
			try {
				using var document = OpenJsonDocument();

				return ReadFromJson<T>(document, key);
			} catch (Exception exception) {
				Log.Error($"Failed to read '{key.Key}' from collection '{key.Collection}', error {exception.ToLogMessage()}");
				throw;
			}
		}
	}

	public virtual void Store<T>(IDataStoreKey key, T value) where T : class {
		using (lockManager.Lock()) {
			try {
				using var document = OpenJsonDocument();

				using var output = UpdateDocument(document, key, value);

				Write(output, storeFile);
			} catch (Exception exception) {
				Log.Error($"Failed to write '{key}', error {exception.ToLogMessage()}");
				throw;
			}
		}
	}

	public virtual void Update<T>(IDataStoreKey key, Func<T, T> updater) where T : class {
		using (lockManager.Lock()) {
			try {
				using var document = OpenJsonDocument();

				var value = ReadFromJson<T>(document, key);

				// When the key has no stored value, nothing is written and the updater is never
				// called.
				if (value == null) {
					return;
				}

				var updatedValue = updater?.Invoke(value);

				// Equals is reference equality unless T overrides it, so returning the same
				// instance skips the write, while a new but equal value is skipped only if T
				// defines equality.
				if (updatedValue.Equals(value)) {
					return;
				}

				using var output = UpdateDocument(document, key, updatedValue);

				Write(output, storeFile);
			} catch (Exception exception) {
				Log.Error($"Failed to update '{key}', error {exception.ToLogMessage()}");
				throw;
			}
		}
	}

	#endregion IDataStore

	private T DeserializeElement<T>(string key, JsonElement root) where T : class {
		if (root.TryGetProperty(key, out var element)) {
			return jsonConvert.Deserialize<T>(element.GetRawText());
		}

		return null;
	}

	private JsonDocument OpenJsonDocument() {
		// A missing or blank file is treated as an empty root object, so reads return null and the
		// first write creates the file.
		var json = storeFile.Exists ? storeFile.ReadAllText() : "{}";

		if (string.IsNullOrWhiteSpace(json)) {
			json = "{}";
		}

		return JsonDocument.Parse(json, documentOptions);
	}

	private T ReadFromJson<T>(JsonDocument document, IDataStoreKey key) where T : class {
		if (!key.HasCollection()) {
			return DeserializeElement<T>(key.Key, document.RootElement);
		}

		if (document.RootElement.TryGetProperty(key.Collection, out var collection)) {
			return DeserializeElement<T>(key.Key, collection);
		}

		return null;
	}

	/// <summary>
	/// Rebuilds the root without the key. For a collection key the collection is written first and
	/// the other root properties after it, so {"a":1,"c":{"x":1,"y":2}} minus c/x becomes
	/// {"c":{"y":2},"a":1}, and a collection that did not exist is written as an empty object.
	/// </summary>
	private Stream RemoveKey(JsonDocument document, IDataStoreKey key) {
		var stream = new MemoryStream();
		using var writer = new Utf8JsonWriter(stream, writerOptions);

		writer.WriteStartObject();

		if (!key.HasCollection()) {
			WriteAdditionalProperties(writer, document.RootElement, key.Key);
		} else {
			writer.WritePropertyName(key.Collection);
			writer.WriteStartObject();
			if (document.RootElement.TryGetProperty(key.Collection, out var collection)) {
				WriteAdditionalProperties(writer, collection, key.Key);
			}
			writer.WriteEndObject();

			WriteAdditionalProperties(writer, document.RootElement, key.Collection);
		}

		writer.WriteEndObject();
		// Pushes the buffered bytes into the memory stream before the writer is disposed; the
		// stream is left at its end for Write to rewind.
		writer.Flush();

		return stream;
	}

	/// <summary>
	/// Uses the same layout as RemoveKey, but writes the new value first, inside its collection or
	/// at the root. Any existing property of that name is dropped because WriteAdditionalProperties
	/// skips it.
	/// </summary>
	private Stream UpdateDocument<T>(JsonDocument document, IDataStoreKey key, T value) where T : class {
		var stream = new MemoryStream();

		using var writer = new Utf8JsonWriter(stream, writerOptions);

		writer.WriteStartObject();

		if (!key.HasCollection()) {
			writer.WritePropertyName(key.Key);
			jsonConvert.Serialize(writer, value);

			WriteAdditionalProperties(writer, document.RootElement, key.Key);
		} else {
			writer.WritePropertyName(key.Collection);
			writer.WriteStartObject();

			writer.WritePropertyName(key.Key);
			jsonConvert.Serialize(writer, value);

			if (document.RootElement.TryGetProperty(key.Collection, out var collection)) {
				WriteAdditionalProperties(writer, collection, key.Key);
			}

			writer.WriteEndObject();

			WriteAdditionalProperties(writer, document.RootElement, key.Collection);
		}

		writer.WriteEndObject();
		writer.Flush();

		return stream;
	}

	private void Write(Stream stream, Common.FilePath file) {
		// The temporary file gets a fresh GUID name in the store's directory, so the store file is
		// only touched by the final move.
		var temp = file.Directory.ToFile($"{Guid.NewGuid()}.json");

		using (var tempStream = temp.OpenWrite()) {
			// Writing left the stream positioned at its end, so it must be rewound before copying.
			stream.Seek(0, SeekOrigin.Begin);
			stream.CopyTo(tempStream);
			tempStream.Flush();
		}

		temp.MoveTo(file);
	}

	private void WriteAdditionalProperties(Utf8JsonWriter writer, JsonElement element, string key) {
		foreach (var property in element.EnumerateObject()) {
			// Copies every property except the one named key, keeping its JSON as parsed.
			if (!property.NameEquals(key)) {
				property.WriteTo(writer);
			}
		}
	}
}
