/*
 * Supplies description records for numeric file type ids. Most come from the Engine, and two
 * extended ids are ones it does not report. The constructor walks the engine's ids from 1 upward,
 * caches each id's valid extensions, then adds the extended ids' extensions. Records are built on
 * first request and memoised. Ids below ExtendedFileTypesStartAt are read from the engine, and ids
 * at or above it come from a built-in table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalleTia.FileInvestigator;

namespace Data.Wrangler.API.FileIdentification
{
   internal class FileTypeDescriptions
   {
      /// <summary>
      /// These values sit above ExtendedFileTypesStartAt, so the engine is never queried for them;
      /// MapFileTypeIdToFiletype maps the same two values to PDF and Forensic_Image.
      /// </summary>
      private enum ExtendedFileTypes
      {
         PdfPortfolio = 65536,
         RawForensicImageSegment = 65537
      }

      private const int ExtendedFileTypesStartAt = 65535;

      private readonly Engine _engine;
      /// <summary>
      /// Memoises built records per id and is filled only through GetDescriptionStruct.
      /// </summary>
      private readonly Dictionary<int, DescriptionStruct> _descriptionCache = new Dictionary<int, DescriptionStruct>();
      /// <summary>
      /// Filled completely in the constructor and only read afterwards.
      /// </summary>
      private readonly IDictionary<int, string[]> _extensionsCache = new Dictionary<int, string[]>();

      public FileTypeDescriptions()
      {
         _engine = new Engine { Key = FileIdentificationEngine.GetLicenseKey() };

         var fileTypeId = 0;
         // The walk treats the engine's ids as contiguous from 1: the first id that does not
         // return Success ends it, so no ids past that point get cached extensions.
         while (true)
         {
            fileTypeId++;
            var returnCode = _engine.GetDescriptionNET(fileTypeId, 0);
            if (returnCode != ErrorReturnCodes.Success)
               break;

            // The engine exposes the last queried description through its properties, so the
            // extensions read here belong to the id just queried.
            _extensionsCache.Add(fileTypeId, _engine.DescValidExtensionsName);
         }

         // Add extended type extensions to cache
         GetExtendedExtensions().ToList().ForEach(x => _extensionsCache.Add(x.Key, x.Value));
      }

      /// <summary>
      /// Returns the cached record for an id, building and caching it on first request. If the
      /// engine query fails, CreateDescriptionStruct throws, nothing is cached, and the next
      /// request for that id tries again.
      /// </summary>
      public DescriptionStruct GetDescriptionStruct(int fileTypeId)
      {
         DescriptionStruct descriptionStruct;
         if (_descriptionCache.ContainsKey(fileTypeId))
         {
            descriptionStruct = _descriptionCache[fileTypeId];
         }
         else
         {
            descriptionStruct = CreateDescriptionStruct(fileTypeId);
            _descriptionCache.Add(fileTypeId, descriptionStruct);
         }

         return descriptionStruct;
      }

      private static Dictionary<int, DescriptionStruct> GetExtendedDescriptions()
      {
         var descriptionList = new Dictionary<int, DescriptionStruct>();

         var desc = new DescriptionStruct
         {
            DescriptionName = "Adobe Portable Document Format (Portfolio)",
            MimeType = "application/pdf",
            PlatformFlags = 0x1EA,
            ContentFlags = 0x800358,
            StorageFlags = 0x22
         };
         descriptionList.Add((int)ExtendedFileTypes.PdfPortfolio, desc);

         var forensicImageDesc = new DescriptionStruct
         {
            DescriptionName = "Forensic Image Segment File",
            MimeType = "",
            PlatformFlags = 0x20,
            ContentFlags = 0x0800_0000,
            StorageFlags = 3
         };
         descriptionList.Add((int)ExtendedFileTypes.RawForensicImageSegment, forensicImageDesc);

         return descriptionList;
      }

      private static Dictionary<int, string[]> GetExtendedExtensions()
      {
         var extensions = new Dictionary<int, string[]>();

         extensions.Add((int)ExtendedFileTypes.PdfPortfolio, new[] { "PDF" });
         extensions.Add((int)ExtendedFileTypes.RawForensicImageSegment, new[] { "002", "###" });

         return extensions;
      }

      private DescriptionStruct CreateDescriptionStruct(int fileTypeId)
      {
         if (fileTypeId < ExtendedFileTypesStartAt)
         {
            // Queries the engine for this id again because the Desc properties read below describe
            // whichever id was queried last.
            var returnCode = _engine.GetDescriptionNET(fileTypeId, 0);
            if (returnCode != ErrorReturnCodes.Success)
               throw new FileIdentificationException((int)returnCode);

            var engineDescription = new DescriptionStruct
            {
               FileTypeId = fileTypeId,
               DescriptionName = _engine.DescName,
               ContentFlags = _engine.DescContentFlags,
               PlatformFlags = _engine.DescPlatformFlags,
               StorageFlags = _engine.DescStorageFlags,
               Extensions = GetExtensionsForFileId(fileTypeId)
            };

            // Only the first MIME type is kept; an empty list or a null first entry gives an empty
            // string.
            if (_engine.DescValidMIMEsName.Length > 0 && _engine.DescValidMIMEsName[0] != null)
               engineDescription.MimeType = _engine.DescValidMIMEsName[0];
            else
               engineDescription.MimeType = String.Empty;
            return engineDescription;
         }

         // An unrecognised code at or above the threshold gives an empty struct with FileTypeId 0;
         // it does not throw. Extended entries take their Extensions from the cache.
         var extendedFileDescriptions = GetExtendedDescriptions();

         var descriptionStruct = new DescriptionStruct();
         if (extendedFileDescriptions.ContainsKey(fileTypeId))
         {
            descriptionStruct.FileTypeId = fileTypeId;
            descriptionStruct.DescriptionName = extendedFileDescriptions[fileTypeId].DescriptionName;
            descriptionStruct.ContentFlags = extendedFileDescriptions[fileTypeId].ContentFlags;
            descriptionStruct.PlatformFlags = extendedFileDescriptions[fileTypeId].PlatformFlags;
            descriptionStruct.StorageFlags = extendedFileDescriptions[fileTypeId].StorageFlags;
            descriptionStruct.MimeType = extendedFileDescriptions[fileTypeId].MimeType;
            descriptionStruct.Extensions = GetExtensionsForFileId(fileTypeId);
         }

         return descriptionStruct;
      }

      /// <summary>
      /// Returns null rather than an empty array for ids the constructor did not cache.
      /// </summary>
      private string[] GetExtensionsForFileId(int fileTypeId)
      {
         if (!_extensionsCache.ContainsKey(fileTypeId))
            return null;

         return _extensionsCache[fileTypeId];
      }
   }
}
