/*
 * Works out where a record's files live on disk from the path configuration, the record ID and its
 * pages. It builds references for extracted text, OCR text, printed text and the TIFF image, picks
 * the one used for indexing from the text state, and lists the paths and wildcard patterns that
 * belong to the record. Most references are computed once and cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;

using IXVARO.IxvaroInterop.Configuration;
using IXVARO.IxvaroInterop.Fields;
using IXVARO.IxvaroInterop.Pages;

namespace IXVARO.IxvaroInterop.Files
{
	public class FileManager
	{
		private readonly int _id;

		    private readonly TextState _textState;
		    private readonly PageManager _pages;
		    private readonly string _recordPath;
		    private readonly IPathConfiguration _paths;
		    /// <summary>
		    /// Its path is read from and written to the given field, so it is not cached.
		    /// </summary>
		    private readonly MutableFileReference _linkedText;
	    
		    private FileReference _extractedText;
		    private FileReference _printedText;
		    private FileReference _tiffFile;
		    private FileReference _ocrText;
		    /// <summary>
		    /// Copied from the configuration once, in the constructor.
		    /// </summary>
		    private readonly bool _useLegacyOcrPath;
			private readonly string _ocrStatus;


		    internal FileManager( IPathConfiguration paths, int id, string recordPath, PageManager pages, IField<string> textPathField, TextState textState = TextState.ExtractedText, string ocrStatus = "" )
		    {
		        if ( paths == null )
		        {
		            throw new ArgumentNullException( nameof(paths) );
		        }
		        if ( pages == null )
		        {
		            throw new ArgumentNullException( nameof(pages) );
		        }

		        _paths = paths;
		        _id = id;
		        _pages = pages;
		        _useLegacyOcrPath = paths.UseLegacyOcr;
		        // A null record path becomes empty, so the legacy OCR path can still be combined.
		        _recordPath = recordPath ?? string.Empty;
		        _linkedText = new MutableFileReference( textPathField );
		        _textState = textState;
				_ocrStatus = ocrStatus;
		    }

		/// <summary>
		/// The references are computed on first access and then reused. Later changes to pages or
		/// configuration are not reflected.
		/// </summary>
		public FileReference ExtractedText => _extractedText ?? ( _extractedText = GetExtractedTextReference() );

		public MutableFileReference LinkedText => _linkedText;

		public FileReference PrintedText => _printedText ?? ( _printedText = GetPrintedFileReference() );

		/// <summary>
		/// The TIFF reference is the first page's image path itself, under the image archive
		/// directory.
		/// </summary>
		public FileReference TiffFile => _tiffFile ?? ( _tiffFile = GetPrintedFileReference( false ) );

		public FileReference ImageDirectory => new FileReference( _paths.ImageDirectory );

		public FileReference ImageArchiveDirectory => new FileReference( _paths.ImageArchiveDirectory );

		public FileReference OcrText => _ocrText ?? ( _ocrText = GetOcrTextReference() );

		/// <summary>
		/// An unlisted TextState falls through to a reference with an empty path.
		/// </summary>
		public FileReference IndexFile
		{
			get
			{
				var preferredText = new FileReference("");
				switch (_textState)
				{
					case TextState.ExtractedText:
						preferredText = ExtractedText;
						break;

					case TextState.OcrText:
						preferredText = OcrText;
						break;

					case TextState.PrintedText:
						preferredText = PrintedText;
						break;

					case TextState.LinkedText:
						// A snapshot of the linked path is taken here. Later changes to the field
						// do not update the returned reference.
						preferredText = new FileReference(LinkedText.Path);
						break;
				}
				return preferredText;
			}
		}


		/// <summary>
		/// Mixes exact paths and wildcard patterns. The extracted-text pattern matches any
		/// extension on the same base name.
		/// </summary>
		public List<string> DocumentFiles
		{
			get
			{
				var docFiles = new List<string>();

				docFiles.Add(ExtractedText.Path.StripExtension() + ".*");

				// OCR entries are added unless the OCR status is exactly "N". The default empty
				// status still adds them.
				if (_ocrStatus != "N")
				{
					// Account for a separate directory containing multiple docs, but we only account for 1 file type in each OCR doc (.txt files)
					var ocrPath = OcrText.Path.StripExtension();
					docFiles.Add(ocrPath + ".*");
					docFiles.Add(ocrPath + "\\*.*");

					// Account for the directory path alone (nothing within would be checked here)
					docFiles.Add(ocrPath);
				}

				// The null-conditional means a record with no pages, and so a null printed path,
				// adds nothing here.
				if (PrintedText.Path?.Length > 0)
				{
					docFiles.Add(PrintedText.Path);
				}

				// Only pages with a non-empty image path that IsRelativePath accepts are included,
				// each resolved against its own base directory.
				var imageFiles = _pages.Where(p => !string.IsNullOrEmpty(p.Image.Path) && p.Image.Path.IsRelativePath())
					.Select(p => GetImageBasePath(p).CombinePathSafe(p.Image.Path)).ToList();

				if (imageFiles.Any())
				{
					docFiles.AddRange(imageFiles);

					// Only the first image's extension is checked. For "a.pdf" in some folder, the
					// entry "a_original.pdf" in the same folder is added.
					if (Path.GetExtension(imageFiles[0]).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
					{
						var pdfOriginal = Path.GetDirectoryName(imageFiles[0]).CombinePathSafe(Path.GetFileNameWithoutExtension(imageFiles[0]) + "_original.pdf");
						docFiles.Add(pdfOriginal);
					}
				}

				return docFiles;
			}
		}


		private string GetImageBasePath(Page page)
		{
			// Pages with SourceId 3 resolve against ImageDirectory. All other pages resolve
			// against ImageArchiveDirectory.
			return page.SourceId == 3 ? ImageDirectory.Path : ImageArchiveDirectory.Path;
		}


		/// <summary>
		/// The ID is padded to eight digits, so 1234567 becomes "01234567". Batch(2) then groups
		/// the digits and the groups are joined with the directory separator.
		/// </summary>
		private static string GetSubfolderPath( int id )
		{
			// Values above 99999999 would need more than eight digits, and negative values cannot
			// be padded this way, so both are refused.
			if ( id < 0 || id > 99999999 )
				throw new InvalidOperationException( "The specified ID, " + id + ", is outside the possible range for whicha file path can be calculated. acceptable range is [0,99999999]" );

			IEnumerable<string> subfolders = id.ToString( "D8" ).Batch( 2 ).Select( x => new string( x ) );

			return string.Join( Path.DirectorySeparatorChar.ToString(), subfolders );
	    }

		    private FileReference GetExtractedTextReference()
		    {
		        // ".txt" is appended after Combine, so the last group of digits becomes the file
		        // name, not a folder.
		        return new FileReference(Path.Combine(_paths.NativeRoot, GetSubfolderPath(_id)) + ".txt");
		    }

		    private FileReference GetPrintedFileReference(bool printedText = true)
		    {
		        // Only the first page matters. With no pages, the reference has a null path.
		        Page firstPage = _pages.FirstOrDefault();

		        if (firstPage == null)
		        {
		            return new FileReference(null);
		        }

		        string path = string.Empty;
		        if (printedText)
		        {
		            // If the image path is rooted, Path.Combine returns it unchanged and ignores
		            // the archive directory.
		            path = Path.Combine(_paths.ImageArchiveDirectory, Path.ChangeExtension(firstPage.Image.Path, "txt"));
		        }
		        else
		        {
		            path = Path.Combine(_paths.ImageArchiveDirectory, firstPage.Image.Path);
		        }

		        return new FileReference(path);
		    }

		    private FileReference GetOcrTextReference()
		    {
		        string path;

		        if (_useLegacyOcrPath)
		        {
		            // Legacy OCR files sit under ImageDirectory, then the record path, named by
		            // the eight-digit ID, with no digit subfolders.
		            path = Path.Combine(_paths.ImageDirectory, _recordPath, _id.ToString("D8")) + ".txt";
		        }
		        else
		        {
		            // The current layout reuses the same digit subfolders as extracted text, but
		            // under OcrDirectory.
		            path = Path.Combine(_paths.OcrDirectory, GetSubfolderPath(_id) + ".txt");
		        }

		        return new FileReference(path);
		    }

	}
}
