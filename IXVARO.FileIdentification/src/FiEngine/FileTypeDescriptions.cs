/*
 * Supplies names, extensions, MIME types, flags and background text for file-type ids. Ids below
 * 65535 are answered by querying the engine, while the two extended ids from 65536 up come from
 * tables built in code. A static constructor fills a shared id-to-name map when the type is first
 * used, and GetAllExtensions fills a shared id-to-extensions map on its first call. Each instance
 * also keeps its own caches of description and background structures, built on demand.
 * GetFileTypeDescription is static and reads only the shared name map.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using TalleTia.FileInvestigator;

namespace IXVARO.FileIdentification.FiEngine
{
	public struct DescriptionStruct
	{
		public int FileId;
		public string DescriptionName;
		public string MimeType;
		public uint PlatformFlags;
		public uint ContentFlags;
		public uint StorageFlags;
		public string[] Extensions;
	}

	/// <summary>
	/// Background text for one file type; known extended types get every text field set to an empty
	/// string.
	/// </summary>
	public struct BackgroundStruct
	{
		public int FileId;
		public string Originator;
		public string Notes;
		public string ViewSoftware;
		public string EditSoftware;
		public string ConvertSoftware;
		public string References;
	}

	internal class FileTypeDescriptions
	{
		/// <summary>
		/// Ids for types the engine does not know: PdfPortfolio is 65536 and
		/// RawForensicImageSegment follows as 65537.
		/// </summary>
		internal enum ExtendedFileTypes { PdfPortfolio = 65536, RawForensicImageSegment }

		/// <summary>
		/// An id below this boundary is queried from the engine, and any id from it upward is
		/// looked up in the in-code tables. So 65535 itself matches no table entry and yields a
		/// default structure.
		/// </summary>
		private const int ExtendedFileTypesStartAt = 65535;

		/// <summary>
		/// These are per-instance caches keyed by file id. An entry is added only after its
		/// structure is built without an exception, so an id that failed is queried again next
		/// time.
		/// </summary>
		private readonly Dictionary<int, DescriptionStruct> _descriptionCache = new Dictionary<int, DescriptionStruct>();
		private readonly Dictionary<int, BackgroundStruct> _backgroundsCache = new Dictionary<int, BackgroundStruct>();

		private readonly Engine _engine;

		public const string UnidentifiedFileTypeDescription = "Unidentified";
		/// <summary>
		/// Id-to-name map shared by all instances, filled once in the static constructor and
		/// returned as is by GetAllDescriptions.
		/// </summary>
		private static readonly Dictionary<int, string> _staticDescriptionNameCache;
		/// <summary>
		/// Stays null until GetAllExtensions builds it; the null check there is what marks it as
		/// built.
		/// </summary>
		private static Dictionary<int, string[]> _extensionsCache;

		public FileTypeDescriptions()
		{
			this._engine = new Engine { Key = FiEngine.GetLicenseKey() };
		}

		/// <summary> Static class intialization routine / constructor </summary>
		static FileTypeDescriptions()
		{
			FileTypeDescriptions._staticDescriptionNameCache = new Dictionary<int, string>();
			FileTypeDescriptions._extensionsCache = null;

			Engine engine = new Engine { Key = FiEngine.GetLicenseKey() };

			// The counter is incremented before each query, so ids are probed from 1 upward. The
			// loop stops at the first id that does not return Success, and no id after a gap is
			// added.
			int fileId = 0;
			while (true)
			{
				fileId++;
				ErrorReturnCodes status = engine.GetDescriptionNET(fileId, 0);
				if (status != ErrorReturnCodes.Success) break;
				FileTypeDescriptions._staticDescriptionNameCache.Add(fileId, engine.DescName);
			}

			// Populate extended FITs in _staticDescriptionNameCache
			FileTypeDescriptions.GetExtendedDescriptions().ToList().ForEach(kvp => _staticDescriptionNameCache.Add(kvp.Key, kvp.Value.DescriptionName));
		}

		/// <summary>
		/// Returns the cached structure for the id, building it with CreateDescriptionStruct on
		/// first request. An engine failure there propagates as FileIdentificationException, and
		/// nothing is cached.
		/// </summary>
		public DescriptionStruct GetDescriptionStruct(int fileId)
		{
			DescriptionStruct description;

			if (this._descriptionCache.ContainsKey(fileId))
			{
				description = this._descriptionCache[fileId];
			}
			else
			{
				description = this.CreateDescriptionStruct(fileId);
				this._descriptionCache.Add(fileId, description);
			}

			return description;
		}

		public BackgroundStruct GetBackgroundStruct(int fileId)
		{
			BackgroundStruct description;

			if (this._backgroundsCache.ContainsKey(fileId))
			{
				description = this._backgroundsCache[fileId];
			}
			else
			{
				description = this.CreateBackgroundStruct(fileId);
				this._backgroundsCache.Add(fileId, description);
			}

			return description;
		}

		public Dictionary<int, string> GetAllDescriptions()
		{
			// Returns the shared static dictionary itself, so a change made by one caller is seen
			// by every other user of this class.
			return FileTypeDescriptions._staticDescriptionNameCache;
		}

		[MethodImpl(MethodImplOptions.Synchronized)] // Make sure cache is only populated by a single thread at a time
		public Dictionary<int, string[]> GetAllExtensions()
		{
			// The map is built only once, and later calls return the same dictionary. Keys come
			// from the name map, so an id appears here only if it got a name in the static
			// constructor and its second query also succeeds.
			if (FileTypeDescriptions._extensionsCache == null)
			{
				FileTypeDescriptions._extensionsCache = new Dictionary<int, string[]>();

				Engine engine = new Engine { Key = FiEngine.GetLicenseKey() };

				foreach (int descriptionName in FileTypeDescriptions._staticDescriptionNameCache.Keys)
				{
					ErrorReturnCodes result = engine.GetDescriptionNET(descriptionName, 0);
					if (result == ErrorReturnCodes.Success)
					{
						FileTypeDescriptions._extensionsCache.Add(descriptionName, engine.DescValidExtensionsName);
					}
				}
				// 'hack' to make sure Extensions Ids start at 0
				FileTypeDescriptions._extensionsCache.Add(0, new[] { string.Empty });

				// Populate extended FITs in _extensionsCache
				FileTypeDescriptions.GetExtendedExtensions().ToList().ForEach(kvp => _extensionsCache.Add(kvp.Key, kvp.Value));
			}

			return FileTypeDescriptions._extensionsCache;
		}

		private BackgroundStruct CreateBackgroundStruct(int fileId)
		{
			// For an engine id, a failed query throws FileIdentificationException carrying the
			// engine's status code.
			if (fileId < ExtendedFileTypesStartAt)
			{
				ErrorReturnCodes status = this._engine.GetBackgroundNET(fileId);
				if (status != ErrorReturnCodes.Success)
				{
					throw new FileIdentificationException((int)status);
				}

				return new BackgroundStruct
				{
					FileId = fileId,
					ConvertSoftware = this._engine.BackgroundConvertSW,
					EditSoftware = this._engine.BackgroundEditSW,
					Notes = this._engine.BackgroundNotes,
					Originator = this._engine.BackgroundOriginator,
					References = this._engine.BackgroundReferences,
					ViewSoftware = this._engine.BackgroundViewSW,
				};
			}
			else
			{
				// No background for extended file types so just returning default structure.
				Dictionary<int, DescriptionStruct> descriptions = FileTypeDescriptions.GetExtendedDescriptions();

				// For an id at or above the boundary that is not in the extended table, such as
				// 65535, the default structure is returned with FileId 0 and every string null.
				BackgroundStruct description = new BackgroundStruct();
				if (descriptions.ContainsKey(fileId))
				{
					description.FileId = fileId;
					description.ConvertSoftware = string.Empty;
					description.EditSoftware = string.Empty;
					description.Notes = string.Empty;
					description.Originator = string.Empty;
					description.References = string.Empty;
					description.ViewSoftware = string.Empty;
				}

				return description;
			}
		}

		private DescriptionStruct CreateDescriptionStruct(int fileId)
		{
			if (fileId < ExtendedFileTypesStartAt)
			{
				ErrorReturnCodes status = this._engine.GetDescriptionNET(fileId, 0);
				if (status != ErrorReturnCodes.Success)
				{
					throw new FileIdentificationException((int)status);
				}

				// MimeType takes the first valid MIME name when one exists and is not null, and an
				// empty string otherwise. Extensions is the engine's array as returned.
				return new DescriptionStruct
				{
					FileId = fileId,
					DescriptionName = this._engine.DescName,
					ContentFlags = this._engine.DescContentFlags,
					PlatformFlags = this._engine.DescPlatformFlags,
					StorageFlags = this._engine.DescStorageFlags,
					MimeType = this._engine.DescValidMIMEsName.Length > 0 && this._engine.DescValidMIMEsName[0] != null ? this._engine.DescValidMIMEsName[0] : string.Empty,
					Extensions = this._engine.DescValidExtensionsName
				};
			}
			else
			{
				Dictionary<int, DescriptionStruct> descriptions = FileTypeDescriptions.GetExtendedDescriptions();

				DescriptionStruct description = new DescriptionStruct();
				// The extended table entries leave FileId unset, so it is assigned here from the
				// requested id. For example, 65537 yields 'Forensic Image Segment File' with
				// extensions 002 and ###.
				if (descriptions.ContainsKey(fileId))
				{
					description.FileId = fileId;
					description.DescriptionName = descriptions[fileId].DescriptionName;
					description.ContentFlags = descriptions[fileId].ContentFlags;
					description.PlatformFlags = descriptions[fileId].PlatformFlags;
					description.StorageFlags = descriptions[fileId].StorageFlags;
					description.MimeType = descriptions[fileId].MimeType;
					description.Extensions = descriptions[fileId].Extensions;
				}

				return description;
			}
		}

		/// <summary> Descriptions for 'extended' file types in the File Identification component </summary>
		/// <returns></returns>
		private static Dictionary<int, DescriptionStruct> GetExtendedDescriptions()
		{
			Dictionary<int, DescriptionStruct> extendedDescriptions = new Dictionary<int, DescriptionStruct>();
			// A new dictionary is built on each call, so callers can change the result without
			// affecting later calls.
			extendedDescriptions.Add((int)ExtendedFileTypes.PdfPortfolio, new DescriptionStruct()
			{
				DescriptionName = "Adobe Portable Document Format (Portfolio)",
				MimeType = "application/pdf",
				PlatformFlags = 0x000001EA,
				ContentFlags = 0x00800358,
				StorageFlags = 0x00000022,
				Extensions = new[] { "PDF" }
			});
			extendedDescriptions.Add((int)ExtendedFileTypes.RawForensicImageSegment, new DescriptionStruct()
			{
				DescriptionName = "Forensic Image Segment File",
				MimeType = "",
				PlatformFlags = 0x00000020,
				ContentFlags = 0x08000000,
				StorageFlags = 0x00000003,
				Extensions = new[] { "002", "###" }
			});

			return extendedDescriptions;
		}

		/// <summary> Extensions for 'extended' file types in the File Identification component </summary>
		/// <returns></returns>
		private static Dictionary<int, string[]> GetExtendedExtensions()
		{
			// These ids and extensions duplicate those in GetExtendedDescriptions. The shared
			// extensions map is filled from this method, and the description structures from that
			// one.
			Dictionary<int, string[]> extendedExtensions = new Dictionary<int, string[]>();
			extendedExtensions.Add((int)ExtendedFileTypes.PdfPortfolio, new[] { "PDF" });
			extendedExtensions.Add((int)ExtendedFileTypes.RawForensicImageSegment, new[] { "002", "###" });

			return extendedExtensions;
		}

		public static string GetFileTypeDescription(int fileId)
		{
			// Zero and negative ids map to the Unidentified text. A positive id missing from the
			// name map throws FileIdentificationException with code 1.
			if (fileId <= 0)
			{
				return UnidentifiedFileTypeDescription;
			}
			else if (FileTypeDescriptions._staticDescriptionNameCache.ContainsKey(fileId))
			{
				return FileTypeDescriptions._staticDescriptionNameCache[fileId];
			}
			else
			{
				throw new FileIdentificationException(1, string.Format("File Id {0} is not a file type known by this version of the file engine", fileId));
			}
		}
	}
}
