/*
 * Builds the image stage of a document import, then passes the same ImportDocumentSettings on to
 * the field-mapping stage. WithImages creates an ImageSettings and runs the lambda. The lambda's
 * steps go page numbering, then production, then extracted text with its encoding, then file type,
 * and each step writes one property on that object. WithoutImages leaves Image null and skips all
 * of them.
 */
using System;
using Relativity.Import.V1.Models.Settings;

namespace Relativity.Import.V1.Builders.Documents
{
	public class ImageSettingsBuilder : IWithImages, IWithPageNumbering, IWithProduction, IWithExtractedText, IWithoutExtractedText,
		IWithExtractedTextEncodingForImages, IWithFileType, IFinalInnerBuilder
	{
		private readonly ImportDocumentSettings _importDocumentSettings;

		internal ImageSettingsBuilder(ImportDocumentSettings importDocumentSettings)
		{
			_importDocumentSettings = importDocumentSettings;
		}

		public IWithFieldsMapping WithImages(Func<IWithPageNumbering, IFinalInnerBuilder> imageSettingsBuilder)
		{
			_importDocumentSettings.Image = new ImageSettings();

			imageSettingsBuilder(this);
			return new FieldsSettingsBuilder(_importDocumentSettings);
		}

		public IWithFieldsMapping WithoutImages()
		{
			return new FieldsSettingsBuilder(_importDocumentSettings);
		}

		public IWithProduction WithAutoNumberImages()
		{
			_importDocumentSettings.Image.PageNumbering = PageNumbering.AutoNumberImages;
			return this;
		}

		public IWithProduction WithPageIDsReadFromInput()
		{
			_importDocumentSettings.Image.PageNumbering = PageNumbering.ReadPageIDsFromInput;
			return this;
		}

		public IWithoutExtractedText WithProduction(int productionID)
		{
			// ProductionID stays null unless this step runs.
			_importDocumentSettings.Image.ProductionID = productionID;
			return this;
		}

		public IWithExtractedText WithoutProduction()
		{
			return this;
		}

		public IWithFileType WithExtractedText(Func<IWithExtractedTextEncodingForImages, IWithFileType> nestedBuilderAction)
		{
			// The flag is set before the nested lambda, so it holds whichever encoding step the
			// lambda picks. The lambda's IWithFileType result is returned so the chain continues
			// to the file-type step.
			_importDocumentSettings.Image.LoadExtractedText = true;

			return nestedBuilderAction(this);
		}

		public IWithFileType WithoutExtractedText()
		{
			// This is set explicitly to false, although a new ImageSettings already starts with
			// false.
			_importDocumentSettings.Image.LoadExtractedText = false;
			return this;
		}

		public IWithFileType WithEncodingAutoDetection()
		{
			// Null is the value stored for encoding auto-detection.
			_importDocumentSettings.Image.ExtractedTextEncoding = null;
			return this;
		}

		public IWithFileType WithEncoding(string encoding)
		{
			_importDocumentSettings.Image.ExtractedTextEncoding = encoding;
			return this;
		}

		public IFinalInnerBuilder WithFileTypeImages()
		{
			_importDocumentSettings.Image.FileType = FileType.Images;
			return this;
		}

		public IFinalInnerBuilder WithFileTypePDF()
		{
			_importDocumentSettings.Image.FileType = FileType.PDF;
			return this;
		}

		public IFinalInnerBuilder WithFileTypeAutoDetection()
		{
			_importDocumentSettings.Image.FileType = FileType.AutoDetect;
			return this;
		}
	}
}
