/*
 * Writes produced pages either as one file per page or all into one file. In single-page mode each
 * page is saved into its own new FileStream with the given or a cloned encoder, and the page image
 * is disposed afterwards. In all-pages mode one stream is opened on the first page and images are
 * buffered in an internal ImageCollection that is saved in batches. Flush must therefore run after
 * the last page, and Dispose closes the stream. Cancellation is checked during batch saves through
 * the collection's ImageSaving event.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Production.Imaging.Common.Enums;
using Production.Imaging.Common.Models;
using Production.Imaging.Common.Results;
using Production.Imaging.Helpers;

using Vintasoft.Imaging;
using Vintasoft.Imaging.Codecs.Encoders;

namespace Production.Imaging.Producers
{
	internal class ProducerWriter : IDisposable
	{
		/// <summary>
		/// The count is checked before it is incremented, so the first batch is saved when the
		/// 101st image is added and holds 101 images; each later batch holds 100.
		/// </summary>
		private const int MaxImageWriteBlock = 100;

		private readonly TargetFileOptions _targetOptions;
		private readonly ImageCollection _imageCollection;
		private readonly EncoderBase _encoder;

		private FileStream _streamWriterAllPages;
		private ulong _imageWriteBlockCount;
		private readonly ProducedResults _productionResults;

		public ProducerWriter(TargetFileOptions options, EncoderBase encoder, ProducedResults productionResults)
		{
			_targetOptions = options;
			_encoder = encoder;
			_imageCollection = new ImageCollection();
			this._productionResults = productionResults;
			_imageCollection.ImageSaving += ImageSaving_Handler;
		}

		public void WriteSync(VintasoftImage image, string filName, int pageNumber)
		{
			if (_targetOptions.PageType == TargetFilePagesType.AllPages)
				WriteAllPages(image);
			else
				WriteSinglePage(image, _encoder, filName, pageNumber);
		}

		public Task WriteSinglePageAsync(VintasoftImage image, string fileName, int pageNumber)
		{
			// The image is passed as task state, and each task clones the encoder so that
			// concurrent saves never share one encoder instance.
			return Task.Factory.StartNew(i =>
			{
				var vintasoftImage = (VintasoftImage)i;

				EncoderBase encoder = null;

				try
				{
					encoder = (EncoderBase)_encoder.Clone();
					WriteSinglePage(vintasoftImage, encoder, fileName, pageNumber);
				}
				finally
				{
					encoder.Dispose();
				}
			},
			image);
		}

		private void WriteSinglePage(VintasoftImage image, EncoderBase encoder, string fileName, int pageNumber)
		{
			var fs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
			// Recorded before saving, so the results contain the entry even if the save then
			// fails.
			_productionResults?.Add(pageNumber, Path.GetFileName(fileName));

			try
			{
				image.Save(fs, encoder);
			}
			finally
			{
				fs.Close();
				fs.Dispose();
				// The caller's image is disposed here, so it must not be used after it has been
				// written.
				image.Dispose();
			}
		}

		private void WriteAllPages(VintasoftImage image)
		{
			if (this._streamWriterAllPages == null)
			{
				var fileName = _targetOptions.GetFileName();
				this._streamWriterAllPages = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
				// The single output file is recorded in the results as page 1.
				this._productionResults?.Add(1, Path.GetFileName(fileName));
			}

			try
			{
				_imageCollection.Add(image);
				if (this._imageWriteBlockCount == MaxImageWriteBlock)
				{
					this.Flush();
					this._imageWriteBlockCount = 0;
				}
			}
			finally
			{
				this._imageWriteBlockCount++;
			}
		}

		public void Flush()
		{
			// Saves all buffered images to the shared stream with the writer's encoder and then
			// disposes them; with nothing buffered it does nothing.
			if (_imageCollection.Count > 0)
			{
				_imageCollection.SaveSync(_streamWriterAllPages, _encoder);
				_imageCollection.ClearAndDisposeItems();
			}
		}

		private void ImageSaving_Handler(object sender, ImageSavingEventArgs e)
		{
			// Throwing here aborts an in-progress batch save when cancellation has been requested.
			_targetOptions.CancelToken.ThrowIfCancellationRequested();
		}

		public void Dispose()
		{
			CloseWriter();
			_imageCollection.ImageSaving -= ImageSaving_Handler;
		}

		private void CloseWriter()
		{
			if (_streamWriterAllPages == null)
				return;

			_streamWriterAllPages.Close();
			_streamWriterAllPages.Dispose();

			_streamWriterAllPages = null;
		}
	}
}
