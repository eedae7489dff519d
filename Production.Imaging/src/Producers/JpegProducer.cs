using Production.Imaging.Common.Models;
using System;
using Vintasoft.Imaging;
using Vintasoft.Imaging.Annotation;
using Vintasoft.Imaging.Codecs.Encoders;

namespace Production.Imaging.Producers
{
    /// <summary>
    /// Produces JPEG output through the base DoProduce.
    /// </summary>
    internal class JpegProducer : ProducerBase, IProducer, IDisposable
    {
        #region Fields

        JpegEncoder _jpegEncoder;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="JpegProducer" /> class
        /// </summary>
        /// <param name="options">The <see cref="ProductionOptions"/></param>
        /// <param name="imageCollection">Image collection</param>
        public JpegProducer(ProductionOptions options,
            ImageCollection imageCollection) : base(options, imageCollection)
        {
        }

        #endregion

        #region Methods
        public void Run()
        {
            // Keeps the EXIF metadata and embeds a thumbnail in each JPEG.
            _jpegEncoder = new JpegEncoder
            {
                Settings =
                {
                    CopyExifMetadata = true,
                    CreateThumbnail = true
                }
            };

            DoProduce(_jpegEncoder);
        }

        /// <summary>
        /// Burns all annotations in image collection 'collection' into the given image
        /// </summary>
        /// <param name="image">Image to burn annotations onto</param>
        /// <param name="collection">Annotations to burn onto the image</param>
        protected override void BurnAnnotations(VintasoftImage image, AnnotationDataCollection collection)
        {
            // The collection argument is not used. The controller burns the image's own
            // annotations.
            AnnotationViewController.BurnAnnotationCollectionOnImage(image);
        }

        /// <summary>
        /// Run creates the encoder, so Dispose tolerates a producer that never ran.
        /// </summary>
        public void Dispose()
        {
            _jpegEncoder?.Dispose();
        }
        #endregion
    }
}
