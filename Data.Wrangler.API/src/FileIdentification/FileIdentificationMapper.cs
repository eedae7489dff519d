/*
 * Sorts a file into a Filetype category in one of two ways: by its lowercased extension alone, or
 * by a numeric file type id, where the extension settles a few ambiguous ids. Both routes use
 * GetExtension, which replaces a missing extension with the sentinel "unknown", so a file with no
 * extension (Unknown) is kept apart from one with an unlisted extension (Miscellaneous). The id
 * route also hands back the id its answer belongs to. That id is the input id except for id 12,
 * where the file is opened as a zip and inspected. Both public methods are extension methods, one
 * on string and one on int.
 */
using System;
using System.IO;
using System.Linq;
using Aspose.Zip;
using Data.Wrangler.API.Enums;
using VELMELIA.Logging;

namespace Data.Wrangler.API.FileIdentification
{
   /// <summary>
   /// Holds no fields beyond the sentinel constant, so calls need no setup and no particular order.
   /// </summary>
   public static class FileIdentificationMapper
   {
      /// <summary>
      /// Sentinel that GetExtension returns when a name has no extension. It is also a case label,
      /// so a file whose name ends in ".unknown" maps the same way as one with no extension.
      /// </summary>
      private const string UnknownExtension = "unknown";

      /// <summary>
      /// Classifies by extension only and never opens the file. Matching ignores case because
      /// GetExtension lowercases, and only the last extension counts, so "backup.tar.gz" yields
      /// "gz" and Gzip_Archive rather than GNU_Tar_Archive. Any extension not listed falls through
      /// to Miscellaneous.
      /// </summary>
      public static Filetype MapExtensionToFiletype(this string fileName)
      {
         // Example: "Budget.XLSX" becomes "xlsx", which hits the Excel group below; "notes" with
         // no dot becomes "unknown" and hits the Unknown case.
         switch (GetExtension(fileName))
         {
            case "pdf": return Filetype.PDF;
            case "pst":
            case "ost": return Filetype.PST;
            case "ns2":
            case "nsf":
            case "ntf":
            case "ndl":
            case "nsg":
            case "nsh": return Filetype.Lotus_Notes_Store;
            case "mbx":
            case "mbox": return Filetype.MBOX;
            case "eml":
            case "emlx": return Filetype.EML;
            case "mht":
            case "mim":
            case "mme":
            case "mime": return Filetype.Mime;
            case "msg": return Filetype.MSG;
            case "ics":
            case "vcs":
               return Filetype.Calendar_Item;
            case "msf":
            case "p7m":
            case "tnef":
               return Filetype.Other_Loose_Email;
            case "xls":
            case "xla":
            case "xlt":
            case "xlb":
            case "xlm":
            case "wws":
            case "xlsx":
            case "xltm":
            case "xlam":
            case "xlsm":
            case "xlsb":
            // csv is grouped with spreadsheets here. The id mapping gives the same answer for its
            // text-like ids only when the path's extension is csv.
            case "csv":
               return Filetype.Microsoft_Excel;
            case "one": return Filetype.Microsoft_OneNote;
            case "ppt":
            case "ppa":
            case "pot":
            case "pps":
            case "pptx":
            case "ppsx":
            case "ppsm":
            case "potx":
            case "pptm":
               return Filetype.Microsoft_Power_Point;
            case "mpp":
            case "mpt":
            case "mpx": return Filetype.Microsoft_Project;
            case "pub":
            case "poc":
               return Filetype.Microsoft_Publisher;
            case "mem":
            case "vrd":
            case "vsd":
            case "vsdx":
            case "vsh":
            case "vss":
            case "vst":
            case "vsw":
            case "vt":
               return Filetype.Microsoft_Visio;
            case "rtf":
            case "wri":
            case "wbk":
               return Filetype.RTF;
            case "doc":
            case "dot":
            case "mcw":
            case "wiz":
            case "wrs":
            case "docx":
            case "docm":
            case "dotm":
            case "dotx":
               return Filetype.Microsoft_Word;
            case "odc":
            case "otc":
            case "odf":
            case "otf":
            case "odg":
            case "otg":
            case "odi":
            case "oti":
            case "odp":
            case "otp":
            case "ods":
            case "ots":
            case "odt":
            case "otm":
            case "ott":
            case "oth":
            case "odb":
            case "sxd":
            case "std":
            case "sxm":
            case "sxi":
            case "sti":
            case "sxc":
            case "stc":
            case "sxw":
            case "stw":
               return Filetype.Open_Office;
            case "bz":
            case "bz2":
            case "bza":
            case "tbv2":
               return Filetype.Bzip_Archive;
            case "tar":
            case "taz":
            case "tgz":
            case "gtar":
               return Filetype.GNU_Tar_Archive;
            case "gz":
            case "gza":
            case "wmz":
            // Because the extension is lowercased first, both ".z" and ".Z" land here.
            case "z":
               return Filetype.Gzip_Archive;
            case "jar":
            case "j":
            case "base":
            case "mzp":
               return Filetype.Java_Archive;
            case "lz":
               return Filetype.Lzip_Archive;
            case "zip":
            case "zipx":
               return Filetype.PKZip_Archive;
            case "rar": return Filetype.RAR_Archive;
            case "lzma":
            case "7z":
               return Filetype.SevenZip_Archive;
            case "evf":
            case "e01":
            case "ewf":
            case "l01":
            case "s01":
            // img and dd count as forensic images purely by name, since this path makes no content
            // check.
            case "img":
            case "dd":
            // Only the literal "001" is listed, so other numbered segment extensions such as "002"
            // fall to Miscellaneous on this path.
            case "001":
            case "gho":
               return Filetype.Forensic_Image;
            case "cmp":
            case "jfi":
            case "jfif":
            case "jif":
            case "jpe":
            case "jpeg":
            case "jpg":
            case "thm":
               return Filetype.JPG;
            case "tiff":
            case "tif":
            case "sep":
            case "tim":
               return Filetype.TIFF;
            case "giff":
            case "gif":
               return Filetype.GIF;
            case "bmp":
            case "dib":
            case "bga":
            // jp2, j2k and the related names in this group map to Bitmap, not JPG.
            case "jp2":
            case "jpg2":
            case "jpx":
            case "mj2":
            case "mjp2":
            case "jpm":
            case "j2k":
            case "jpc":
            case "rle":
            case "vga":
            case "pcx":
            case "pcc":
               return Filetype.Bitmap;
            case "png": return Filetype.PNG;
            case "spiff":
            case "spf":
            case "dcx":
            case "cmm":
            case "tga":
            case "vda":
            case "targa":
            case "pix":
            case "bpx":
            case "ivb":
            case "xps":
               return Filetype.Other_Image;
            case "cfg":
            case "cnf":
            case "iss":
               return Filetype.Configuration_Settings;
            case "xml":
               return Filetype.XML;
            // log has its own category here; in the id mapping a log extension can also override a
            // text id or an SQL id.
            case "log":
               return Filetype.Log_File;
            case "txt":
            case "asc":
            case "bat":
            case "inf":
            case "ini":
            case "mak":
            case "mk":
            case "text":
               return Filetype.Plain_Text;
            case "html":
            case "htm":
            case "http":
            case "xht":
            case "xhtml":
               return Filetype.HTML;
            case "sql":
               return Filetype.SQL;
            case "ldf":
            case "mdf":
            case "ndf":
               return Filetype.Microsoft_SQL_Server_Database;
            case "acc":
            case "accda":
            case "accdb":
            case "accde":
            case "accdt":
            case "accdu":
            case "adp":
            case "dpm":
            case "ldb":
            case "mad":
            case "maf":
            case "mam":
            case "maq":
            case "mda":
            case "mdb":
            case "mde":
            case "mdt":
            case "mdw":
            case "rpt":
            case "sbc":
            case "snp":
            case "wcd":
               return Filetype.Microsoft_Access;
            case "chm":
               return Filetype.Help_File;
            case "tmp":
               return Filetype.Temp_File;
            case "dll":
               return Filetype.Application_Extension;
            case "exe":
               return Filetype.Executable;
            case "cab":
            case "pkg":
            case "gdp":
            case "cdm":
            case "msu":
               return Filetype.Cabinet_File;
            case "com":
               return Filetype.MSDOS_Application;
            case "dat":
               return Filetype.DAT_File;
            case "pages":
            case "numbers":
            case "key":
               return Filetype.Apple_iWork;
            // Reached when the name had no extension, because GetExtension substitutes the
            // sentinel. The constant is a compile-time string, which lets it serve as a case
            // label.
            case UnknownExtension:
               return Filetype.Unknown;
            // Every other non-empty extension ends here, including numeric ones other than "001".
            default:
               return Filetype.Miscellaneous;
         }
      }

      /// <summary>
      /// Classifies by a numeric file type id. The path supplies the extension that a few ids
      /// consult and, for id 12, the file to open. actualMappedTypeId reports the id the result
      /// belongs to, and it equals fileTypeId on every path except id 12. Unlisted ids reach the
      /// default, which does not consult the extension table.
      /// </summary>
      public static Filetype MapFileTypeIdToFiletype(this int fileTypeId, string filePath, out int actualMappedTypeId)
      {
         // Assigned first so that every return except the id-12 branch reports the caller's own
         // id, and so the out parameter is set on every path.
         actualMappedTypeId = fileTypeId;
         // Computed once before the switch because several branches compare against it; a path
         // with no extension yields "unknown".
         var fileExtension = GetExtension(filePath);
         switch (fileTypeId)
         {
            case 258:
            case 1331:
            case 4062:
            case 4063:
            case 4064:
            case 4065:
            case 4516:
            case 4517:
            case 4521:
            case 4522:
            case 4523:
            case 4524:
            case 4572:
            case 4573:
            case 4574:
            case 4575:
            case 4576:
            case 4577:
            case 4578:
            case 4579:
            case 4580:
            case 4581:
            case 4582:
            case 4583:
            case 4584:
            case 4585:
            case 4586:
            case 4676:
            case 4677:
            case 4678:
            case 4679:
            case 4680:
            case 4681:
            case 4682:
            case 4683:
            case 4684:
            case 4685:
            case 4686:
            case 4687:
            // 65536 is the PdfPortfolio value of the ExtendedFileTypes enum in
            // FileTypeDescriptions, and it is grouped here with the engine-reported PDF ids.
            case 65536: // PdfPortfolio
               return Filetype.PDF;
            case 336:
            case 920:
            case 2724:
            case 4560:
            case 4561:
               return Filetype.PST;
            case 900:
               return Filetype.Lotus_Notes_Store;
            case 365:
            case 862:
            case 863:
            case 3050:
               return Filetype.MBOX;
            case 536:
            case 538:
            case 539:
            case 540:
            case 542:
            case 545:
            case 546:
            case 550:
            case 571:
            case 574:
            case 575:
            case 577:
            case 578:
            case 703:
            case 933:
            case 1263:
            case 2604:
            case 2605:
            case 2606:
            case 3563:
               return Filetype.EML;
            case 1262:
            case 1810:
               return Filetype.Mime;
            case 148:
               return Filetype.MSG;
            case 2072:
               return Filetype.Calendar_Item;
            case 1811:
            case 1937:
            case 2816:
            case 3108:
               return Filetype.Other_Loose_Email;
            case 111:
            case 451:
            case 1248:
            case 1766:
            case 2209:
            case 2626:
            case 4219:
            case 4220:
            case 4221:
               return Filetype.Microsoft_Excel;
            case 2376:
            case 4226:
               return Filetype.Microsoft_OneNote;
            case 164:
            case 718:
            case 1758:
            case 2210:
            case 4222:
            case 4223:
            case 4224:
            case 4225:
               return Filetype.Microsoft_Power_Point;
            case 348:
            case 1253:
               return Filetype.Microsoft_Project;
            case 127:
            case 1304:
            case 1356:
               return Filetype.Microsoft_Publisher;
            case 1130:
            case 1132:
            case 1133:
            case 2393:
            case 3964:
            case 4551:
            case 4552:
               return Filetype.Microsoft_Visio;
            case 215:
            case 3299:
            case 1756:
            case 269:
               return Filetype.RTF;
            case 216:
            case 217:
            case 229:
            case 1136:
            case 1249:
            case 1761:
            case 2208:
            case 2738:
            case 2763:
            case 4216:
            case 4217:
            case 4218:
               return Filetype.Microsoft_Word;
            case 1499:
            case 2488:
            case 2489:
            case 2490:
            case 2491:
            case 2492:
            case 2493:
            case 2494:
            case 2495:
            case 2496:
            case 2497:
            case 2498:
            case 2499:
            case 2500:
            case 2501:
            case 2502:
            case 2503:
            case 2610:
            case 2611:
            case 2612:
            case 2613:
            case 2614:
            case 2615:
               return Filetype.Open_Office;
            case 1426:
            case 1582:
            case 2302:
               return Filetype.Bzip_Archive;
            case 1087:
            case 2313:
            case 2314:
               return Filetype.GNU_Tar_Archive;
            case 44:
            case 1088:
            case 1609:
               return Filetype.Gzip_Archive;
            case 1430:
            case 1431:
            case 1432:
               return Filetype.Java_Archive;
            case 3422:
            case 4533:
               return Filetype.Lzip_Archive;
            // The only case that opens the file: the archive's contents decide between the Office
            // formats and a plain zip. It is also the only branch that changes actualMappedTypeId.
            case 12:
               return DetectOpenXmlForZipFile(filePath, out actualMappedTypeId);
            case 283:
            case 584:
            case 1735:
            case 1971:
            case 3176:
            case 3177:
            case 4571:
               return Filetype.PKZip_Archive;
            case 3164:
            case 1252:
               return Filetype.RAR_Archive;
            case 1519:
            case 2815:
            case 4227:
               return Filetype.SevenZip_Archive;
            case 3126:
            case 1440:
            case 1473:
            case 2675:
            case 2676:
            case 2677:
            case 2678:
            case 2679:
            case 2680:
            case 2847:
            case 4103:
            case 4104:
            case 4620:
            // 65537 is the RawForensicImageSegment value of the ExtendedFileTypes enum in
            // FileTypeDescriptions.
            case 65537: // RawForensicImageSegment
               return Filetype.Forensic_Image;
            case 173:
            case 185:
            case 1332:
            case 1733:
               return Filetype.JPG;
            case 146:
            case 298:
            case 321:
            case 2929:
               return Filetype.TIFF;
            case 4:
            case 1747:
               return Filetype.GIF;
            case 5:
            case 11:
            case 162:
            case 287:
            case 319:
            case 509:
            case 1294:
            case 1660:
            case 1778:
               return Filetype.Bitmap;
            case 965:
               return Filetype.PNG;
            case 19:
            case 2148:
            case 2921:
               return Filetype.Other_Image;
            // These text-like ids let the extension break the tie: "data.CSV" becomes
            // Microsoft_Excel, "app.log" becomes Log_File, and anything else, including no
            // extension, becomes Plain_Text.
            case 3:
            case 22:
            case 352:
            case 405:
            case 456:
            case 1242:
            case 1254:
            case 1258:
            case 1734:
            case 3341:
            case 3342:
            case 3712:
            case 4003:
               if (fileExtension == "csv")
                  return Filetype.Microsoft_Excel;
               if (fileExtension == "log")
                  return Filetype.Log_File;
               return Filetype.Plain_Text;
            case 455:
            case 1240:
            case 2189:
               return Filetype.Configuration_Settings;
            case 623:
            case 660:
            case 1232:
            case 1236:
            case 1237:
               return Filetype.Log_File;
            case 342:
            case 1772:
            case 2327:
            case 2328:
            case 2329:
            case 2330:
            case 2331:
            case 2338:
               return Filetype.XML;
            case 315:
            case 415:
            case 488:
            case 1771:
            case 2827:
            case 2828:
            case 2829:
            case 2830:
            case 2831:
            case 4109:
               return Filetype.HTML;
            // Id 1060 defers entirely to the extension table, so the result is whatever
            // MapExtensionToFiletype gives for the path, including Unknown when there is no
            // extension.
            case 1060:
               return MapExtensionToFiletype(filePath);
            // A log extension wins over this id, so "query.log" with id 1079 gives Log_File while
            // "query.sql" gives SQL.
            case 1079:
               if (fileExtension == "log")
                  return Filetype.Log_File;
               return Filetype.SQL;
            case 519:
            case 1556:
               return Filetype.Microsoft_SQL_Server_Database;
            case 330:
            case 483:
            case 522:
            case 829:
            case 851:
            case 852:
            case 854:
            case 856:
            case 865:
            case 1521:
            case 1560:
            case 2396:
               return Filetype.Microsoft_Access;
            case 338:
               return Filetype.Help_File;
            case 379:
            case 628:
            case 702:
               return Filetype.Temp_File;
            case 291:
            case 292:
            case 296:
            case 325:
            case 2397:
            case 2684:
            case 2685:
            case 2686:
               return Filetype.Application_Extension;
            case 77:
            case 288:
            case 289:
            case 2681:
            case 2682:
            case 2683:
               return Filetype.Executable;
            case 99:
            case 347:
            case 953:
            case 2459:
            case 2487:
               return Filetype.Cabinet_File;
            case 15:
            case 30:
               return Filetype.MSDOS_Application;
            case 353:
               return Filetype.DAT_File;
            case 4105:
            case 4106:
            case 4107:
               return Filetype.Apple_iWork;
            // Empty_File comes only from this id; the extension mapping has no route to it.
            case 316:
               return Filetype.Empty_File;
            // Unlisted ids do not fall back to the extension table. They only separate a path with
            // no extension (Unknown) from everything else (Miscellaneous), so "a.pdf" with an
            // unlisted id gives Miscellaneous.
            default:
               if (fileExtension == UnknownExtension)
                  return Filetype.Unknown;
               return Filetype.Miscellaneous;
         }
      }

      /// <summary>
      /// Opens the file as a zip and reads its [Content_Types].xml entry to tell the Office OpenXML
      /// formats apart from an ordinary zip. Each returned id falls in the matching group of
      /// MapFileTypeIdToFiletype's switch: 2210 under PowerPoint, 2208 under Word, 2209 under Excel
      /// and 12 under the id-12 case. On failure it returns 0, which the switch sends to its
      /// default.
      /// </summary>
      private static Filetype DetectOpenXmlForZipFile(string filePath, out int actualMappedTypeId)
      {
         try
         {
            // The archive is disposed when this block exits, including on the early returns inside
            // it.
            using (var archive = new Archive(filePath))
            {
               // An archive with no entries is reported as a plain zip without scanning.
               if (!archive.Entries.Any())
               {
                  actualMappedTypeId = 12;
                  return Filetype.PKZip_Archive;
               }

               foreach (var entry in archive.Entries)
               {
                  // The name comparison ignores case, so an entry whose name differs only in
                  // letter case also matches.
                  if (!entry.Name.Equals("[Content_Types].xml", StringComparison.OrdinalIgnoreCase))
                     continue;

                  // The whole entry is read into one string so that plain substring checks can be
                  // made against it.
                  var text = new StreamReader(entry.Open()).ReadToEnd();
                  
                  // The checks run in a fixed order (presentation, then word processing, then
                  // spreadsheet) and the first match returns, so a part list naming more than one
                  // of these takes the earliest.
                  if (text.Contains("application/vnd.openxmlformats-officedocument.presentationml"))
                  {
                     Log.Info($"FileIdentificationMapper.DetectOpenXmlForZipFile(). Found expected data in '{filePath}' to identify it as Microsoft_Power_Point.");
                     actualMappedTypeId = 2210;
                     return Filetype.Microsoft_Power_Point;
                  }

                  if (text.Contains("vnd.openxmlformats-officedocument.wordprocessingml"))
                  {
                     Log.Info($"FileIdentificationMapper.DetectOpenXmlForZipFile(). Found expected data in '{filePath}' to identify it as Microsoft_Word.");
                     actualMappedTypeId = 2208;
                     return Filetype.Microsoft_Word;
                  }

                  if (text.Contains("application/vnd.openxmlformats-officedocument.spreadsheetml"))
                  {
                     Log.Info($"FileIdentificationMapper.DetectOpenXmlForZipFile(). Found expected data in '{filePath}' to identify it as Microsoft_Excel.");
                     actualMappedTypeId = 2209;
                     return Filetype.Microsoft_Excel;
                  }

                  // Only the first matching entry is examined; if it names none of the three
                  // formats, the loop stops rather than looking at later entries.
                  break;
               }
               // Reached when the content-types entry is absent or names none of the three
               // formats; the file keeps id 12 and stays a plain zip.
               actualMappedTypeId = 12;
               return Filetype.PKZip_Archive;
            }
         }
         catch
         {
            // Any exception while opening or reading lands here, so a zip-id file that cannot be
            // read as a zip becomes Miscellaneous with id 0 instead of propagating to the caller.
            Log.Warning($"FileIdentificationMapper.DetectOpenXmlForZipFile(). Could not open file '{filePath}' as ZIP file. Setting filetype to Miscellaneous.");
            actualMappedTypeId = 0;
            return Filetype.Miscellaneous;
         }
      }

      /// <summary>
      /// Reduces a name to a bare lowercase extension, so ".PDF" becomes "pdf". A null name, a name
      /// without a dot, or a name ending in a dot all give "unknown".
      /// </summary>
      private static string GetExtension(string fileName)
      {
         var extension = Path.GetExtension(fileName);
         if (string.IsNullOrEmpty(extension))
            extension = UnknownExtension;
         // Path.GetExtension keeps the leading dot, which the case labels leave out, so it is
         // stripped here; the sentinel has no dot and passes through unchanged.
         if (extension.StartsWith("."))
            extension = extension.Substring(1);
         // Invariant lowercasing keeps the case labels matching whatever the current culture is.
         extension = extension.ToLowerInvariant();
         return extension;
      }
   }
}
