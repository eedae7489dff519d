/*
 * Cleans up every image of a collection in place before OCR, reporting progress through the
 * options' callback with state Init, then once per page with state Process, then End. One
 * OcrPreprocessingCommand is configured by switching off each sub-step whose option is false. It
 * is then wrapped in a CompositeCommand with dark-line removal and, for plain-text targets only, a
 * black-and-white conversion. When segmentation is on, the text regions found on each page are
 * collected in SegmentationResults keyed by image.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Vintasoft.Imaging;
using Vintasoft.Imaging.ImageProcessing;
using Vintasoft.Imaging.ImageProcessing.Document;
using Vintasoft.Imaging.ImageProcessing.Info;

using Production.Imaging.Common.Enums;
using Production.Imaging.Common.EventArguments;
using Production.Imaging.Common.Models;

using Vintasoft.Imaging.Codecs.Encoders;

namespace Production.Imaging.Ocr
{
	internal class OcrPreprocessing
	{
		/// <summary>
		/// Created only when segmentation is enabled; otherwise it keeps whatever a previous call
		/// left, which may be null.
		/// </summary>
		public Dictionary<VintasoftImage, ReadOnlyCollection<ImageRegion>> SegmentationResults { get; private  set; }

		internal void Execute(ImageCollection images, OcrPreprocessingOptions options, OcrOptions ocrOptions)
		{
			// A null options object skips all preprocessing and progress reporting and leaves the
			// images unchanged.
			if (options == null)
				return;

			var ocrImagesProgress = new OcrImagesProgress(0, images.Count) { State = OcrEventStates.Init };
			options.ImageProcessingProgress?.Invoke(ocrImagesProgress);

			ocrImagesProgress.State = OcrEventStates.Process;

			var ocrPreprocValue = new OcrPreprocessingCommand();

			if (!options.AutoInvert)
				ocrPreprocValue.AutomaticalInvert = null;

			if (!options.HalftoneRemoval)
				ocrPreprocValue.HalftoneRemoval = null;

			if (!options.ClearBorder)
				ocrPreprocValue.BorderClear = null;

			if (!options.Despeckle)
				ocrPreprocValue.Despeckle = null;

			if (!options.Deskew)
				ocrPreprocValue.Deskew = null;

			if (!options.HolePunchRemoval)
				ocrPreprocValue.HolePunchRemoval = null;

			if (!options.Segmentation)
			{
				ocrPreprocValue.Segmentation = null;
			}
			else
			{
				SegmentationResults = new Dictionary<VintasoftImage, ReadOnlyCollection<ImageRegion>>();
				// The command's default Segmentation settings object is changed here, not created,
				// so this relies on it being present by default.
				ocrPreprocValue.Segmentation.BorderSize = 2;
			}

			if (options.AutoInvert)
				ocrPreprocValue.AutomaticalInvert = new AutoInvertCommand();

			ocrPreprocValue.AutomaticalOrientation = options.AutoOrientation ? new AutoTextOrientationCommand() : null;

			var lineRemovalCommand = new LineRemovalCommand(LinesType.Dark);

			ChangePixelFormatToBlackWhiteCommand blackAndWhiteCommand = null;

			if (ocrOptions.TargetFileType == TargetFileTypes.Txt)
				blackAndWhiteCommand = new ChangePixelFormatToBlackWhiteCommand();

			// Array order is execution order: OCR cleanup first, then line removal, then the
			// optional binarization last.
			ProcessingCommandBase[] commands = { ocrPreprocValue, lineRemovalCommand };

			if (blackAndWhiteCommand != null)
			{
				var newLength = commands.Length + 1;
				Array.Resize(ref commands, newLength);
				commands[newLength - 1] = blackAndWhiteCommand;
			}

			var command = new CompositeCommand(commands);

			for (var index = 0; index < images.Count; index++)
			{
				ocrImagesProgress.FileName = Path.GetFileName(images[index].SourceInfo.Filename);
				ocrImagesProgress.Page = index + 1;

				options.ImageProcessingProgress?.Invoke(ocrImagesProgress);
				command.ExecuteInPlace(images[index]);

				// SegmentationTextRegions is read right after each page is processed, so each
				// entry holds that page's regions; Dictionary.Add throws if the same image appears
				// twice.
				if (ocrPreprocValue.Segmentation != null)
					SegmentationResults.Add(images[index], ocrPreprocValue.SegmentationTextRegions);

				// Cancellation is checked after each page, so pages already processed stay
				// modified when the OperationCanceledException propagates.
				ocrOptions.CancelToken.ThrowIfCancellationRequested();
			}

			ocrImagesProgress.State = OcrEventStates.End;
			options.ImageProcessingProgress?.Invoke(ocrImagesProgress);
		}
	}
}
