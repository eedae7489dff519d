/*
 * Produces PDF output by configuring a Flate-compressing PdfEncoder, stamped with the product name
 * as document producer, and passing it to the shared DoProduce pipeline in ProducerBase.
 * Annotations are drawn as PDF annotations where possible, with a fallback that rasterizes them
 * onto the page.
 */
using System;

using Imaging.CustomAnnotations.Helpers;
using Imaging.CustomAnnotations.RedactionHandlers;

using Production.Imaging.Common.Helpers;
using Production.Imaging.Common.Models;
using Production.Imaging.Helpers;

using Vintasoft.Imaging;
using Vintasoft.Imaging.Annotation;
using Vintasoft.Imaging.Annotation.UI;
using Vintasoft.Imaging.Codecs.Encoders;

namespace Production.Imaging.Producers
{
	internal class PdfProducer : ProducerBase, IProducer, IDisposable
	{
		private PdfEncoder _pdfEncoder;

		public PdfProducer(ProductionOptions options, ImageCollection imageCollection)
			: base(options, imageCollection) { }

		public void Run()
		{
			_pdfEncoder = new PdfEncoder
			{
				Settings =
				{
					Compression = PdfImageCompression.Flate,
				},
				SaveAndSwitchSource = false,
				CreateNewFile = false
			};
			_pdfEncoder.Settings.DocumentProducer = AssemblyInfo.Product;

			DoProduce(_pdfEncoder);
		}

		protected override void BurnAnnotations(VintasoftImage image, AnnotationDataCollection collection)
		{
			// A false result means the annotations could not be drawn as PDF annotations, so the
			// view controller burns them into the page instead.
			if (!image.DrawPdfAnnotations(collection))
				AnnotationViewController.BurnAnnotationCollectionOnImage(image);
		}


		public void Dispose()
		{
			// Null-conditional because the encoder exists only after Run has been called.
			_pdfEncoder?.Dispose();
		}
	}
}
