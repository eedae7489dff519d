/*
 * Adds encryption on top of the JSON store for keys that implement ISecureDataStoreKey and leaves
 * other keys to the base behaviour. A secure value is serialized to JSON, protected with Windows
 * DPAPI for the current user, and stored as a Base64 string record. Its key has Base64-encoded
 * collection and key names. Reads first try that record, then fall back to an entry with cipher
 * and entropy bytes under the unencoded key. When decryption or parsing fails they return null
 * instead of throwing.
 */
using DiscoveryPortal.Common;
using VELMELIA.Logging;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace DiscoveryPortal.Infrastructure.Store;

internal abstract class SecureDataStore : JsonDataStore {
	private readonly IJsonConvert jsonConvert;

	public SecureDataStore(FilePath file, LockManager lockManager, IJsonConvert jsonConvert) : base(file, lockManager, jsonConvert) {
		this.jsonConvert = jsonConvert;
	}

	public override IReadOnlyCollection<KeyValuePair<IDataStoreKey, T>> GetCollection<T>(string collectionKey) {
		return base.GetCollection<T>(collectionKey);
	}

	public override T Read<T>(IDataStoreKey key) {
		if (key is ISecureDataStoreKey) {
			return SecureRead<T>(key);
		}

		return base.Read<T>(key);
	}

	public override void Store<T>(IDataStoreKey key, T value) {
		if (key is ISecureDataStoreKey) {
			var record = CreateSecureRecord(value);
			var secureKey = CreateSecureKey(key);

			base.Store(secureKey, record);
		} else {
			base.Store(key, value);
		}
	}

	public override void Update<T>(IDataStoreKey key, Func<T, T> updater) {
		if (key is ISecureDataStoreKey) {
			var storedValue = SecureRead<T>(key);
			// A missing value reaches the updater as null, and the result is stored even when it
			// is unchanged.
			var updatedValue = updater?.Invoke(storedValue);

			Store(key, updatedValue);
		} else {
			base.Update(key, updater);
		}
	}

	private IDataStoreKey CreateSecureKey(IDataStoreKey dataStoreKey) {
		// The stored key therefore differs from the plain key used by Delete and by the fallback
		// read.
		var encryptedKey = Convert.ToBase64String(Encoding.UTF8.GetBytes(dataStoreKey.Key));
		var encryptedCollectionKey = Convert.ToBase64String(Encoding.UTF8.GetBytes(dataStoreKey.Collection));

		return new GenericKey(encryptedCollectionKey, encryptedKey);
	}

	private ValueRecord<string> CreateSecureRecord<T>(T value) {
		var json = jsonConvert.Serialize(value);

		return ValueRecord.String(EncryptToBase64(json));
	}

	private string DecryptBase64ToString(string base64, byte[] entropy = null) {
		var data = Convert.FromBase64String(base64);
		// With CurrentUser scope, only the Windows user who protected the data can unprotect it.
		var decryptedBytes = ProtectedData.Unprotect(data, entropy, DataProtectionScope.CurrentUser);

		return Encoding.UTF8.GetString(decryptedBytes);
	}

	private string EncryptToBase64(string value, byte[] entropy = null) {
		var bytes = Encoding.UTF8.GetBytes(value);
		var encryptedBytes = ProtectedData.Protect(bytes, entropy, DataProtectionScope.CurrentUser);

		var base64 = Convert.ToBase64String(encryptedBytes);

		return base64;
	}

	private T ReadSecureEntry<T>(IDataStoreKey key) where T : class {
		try {
			var secureEntry = base.Read<SecureEntry>(key);

			if (secureEntry == null) {
				return null;
			}

			// Entries in this shape carry the entropy they were protected with, which Unprotect
			// needs back.
			var decryptedBytes = ProtectedData.Unprotect(secureEntry.Cipher, secureEntry.Entropy, DataProtectionScope.CurrentUser);

			var decrypted = Encoding.UTF8.GetString(decryptedBytes);

			var value = jsonConvert.Deserialize<T>(decrypted);

			return value;
		} catch (Exception exception) {
			Log.Error($"Failed to read '{key.Key}' from collection '{key.Collection}', error {exception.ToLogMessage()}");

			return null;
		}
	}

	private T ReadSecureKey<T>(IDataStoreKey key) where T : class {
		try {
			var secureKey = CreateSecureKey(key);

			var record = base.Read<ValueRecord<string>>(secureKey);

			// An empty record counts as absent, so SecureRead goes on to the fallback.
			if (record == null || string.IsNullOrWhiteSpace(record.Value)) {
				return null;
			}

			var json = DecryptBase64ToString(record.Value);

			var value = jsonConvert.Deserialize<T>(json);

			return value;
		} catch (Exception exception) {
			Log.Error($"Failed to read '{key.Key}' from collection '{key.Collection}', error {exception.ToLogMessage()}");

			return null;
		}
	}

	private T SecureRead<T>(IDataStoreKey key) where T : class {
		try {
			var value = ReadSecureKey<T>(key);

			return value ?? ReadSecureEntry<T>(key);
		} catch (Exception exception) {
			Log.Error($"Failed to read '{key.Key}' from collection '{key.Collection}', error {exception.ToLogMessage()}");

			return null;
		}
	}

	/// <summary>
	/// Shape read by the fallback path: the protected bytes and the entropy used to protect them.
	/// </summary>
	private class SecureEntry {
		public byte[] Cipher { get; set; }
		public byte[] Entropy { get; set; }
	}
}
