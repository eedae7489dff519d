/*
 * Adds header, footer and side text to a Vintasoft image. The text is handed to a PDF-specific
 * handler when the image was decoded by PdfDecoder, and to a generic image handler otherwise. Each
 * handler is created on first need and then reused. Create stores the four text lines, scales the
 * configured font for the given image, and passes everything to the chosen handler's Execute.
 */
using Imaging.CustomAnnotations.Helpers;
using Production.Imaging.Common.Models;
using System;
using System.Drawing;
using Vintasoft.Imaging;
using Vintasoft.Imaging.Annotation;
using Vintasoft.Imaging.Codecs.Decoders;

namespace Production.Imaging.HeaderFooters
{
    public class HeaderFooterHandler
    {
        #region Fields

        private readonly bool _resizeImage;
        private readonly Font _font;
        private TextLine _header;
        private TextLine _footer;
        private TextLine _leftText;
        private TextLine _rightText;
        /// <summary>
        /// Created on first need and then reused across Create calls on this instance.
        /// </summary>
        private IHeaderFooterHandler _pdfHandler;
        private IHeaderFooterHandler _imageHandler;

        #endregion

        #region Constructor

        public HeaderFooterHandler(bool resizeImage, Font font)
        {
            _resizeImage = resizeImage;
            _font = font;
        }

        #endregion

        #region Methods

        public void Create(VintasoftImage image, AnnotationDataCollection annotationDataCollection, TextLine header, TextLine footer, TextLine leftText, TextLine rightText)
        {
            _header = header;
            _footer = footer;
            _leftText = leftText;
            _rightText = rightText;
            // At least one of the four lines must be given. The fields are assigned first, so a
            // call that throws still replaces the stored lines.
            if (_header == null && _footer == null && _leftText == null && _rightText == null)
            {
                throw new ArgumentException("All TextLine arguments are null");
            }

            IHeaderFooterHandler hfh;

            if (image.SourceInfo.Decoder is PdfDecoder)
            {
                if (_pdfHandler == null)
                {
                    _pdfHandler = new PdfHeaderFooterHandler();
                }
                hfh = _pdfHandler;
            }
            else
            {
                if (_imageHandler == null)
                {
                    _imageHandler = new ImageHeaderFooterHandler();
                }
                hfh = _imageHandler;
            }

            // The font is scaled per image from the constructor's font; the stored _font itself is
            // not replaced.
            Font font = VintasoftHelper.ScaleFont(image, _font);
            hfh.Execute(image, _resizeImage, font, _header, _footer, _leftText, _rightText, annotationDataCollection);
        }

        #endregion


    }
}
