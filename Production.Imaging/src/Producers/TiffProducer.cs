/*
 * Produces TIFF output through the shared DoProduce pipeline. Color targets use LZW compression;
 * non-color targets use CCITT Group 4 with a color-matrix black-and-white binarization on the
 * encoder. Annotations are always rasterized onto the page.
 */
using System;

using Imaging.CustomAnnotations.Helpers;

using Production.Imaging.Common.Models;

using Vintasoft.Imaging;
using Vintasoft.Imaging.Annotation;
using Vintasoft.Imaging.Annotation.UI;
using Vintasoft.Imaging.Codecs.Encoders;
using Vintasoft.Imaging.Codecs.ImageFiles.Tiff;
using Vintasoft.Imaging.ImageProcessing;

namespace Production.Imaging.Producers
{
	internal class TiffProducer : ProducerBase, IProducer, IDisposable
	{
		private TiffEncoder _tiffEncoder;

		public TiffProducer(ProductionOptions options, ImageCollection imageCollection)
			: base(options, imageCollection) { }

		public void Run()
		{
			_tiffEncoder = new TiffEncoder
			{
				Settings =
				{
					Compression = (TargetOptions.IsColor) ? TiffCompression.Lzw : TiffCompression.Ccitt4
				},
				SaveAndSwitchSource = false,
				CreateNewFile = false
			};

			// All black and white pages must match.
			if (TargetOptions.IsColor == false)
				_tiffEncoder.Settings.BinarizationCommand = new ChangePixelFormatToBlackWhiteCommand(BinarizationMode.ColorMatrix);

			DoProduce(_tiffEncoder);
		}

		protected override void BurnAnnotations(VintasoftImage image, AnnotationDataCollection collection)
		{
			// Burns through the view controller set up by DoProduce rather than through the passed
			// collection.
			AnnotationViewController.BurnAnnotationCollectionOnImage(image);
		}

		public void Dispose()
		{
			// Null when Run was never called.
			_tiffEncoder?.Dispose();
		}
	}
}
