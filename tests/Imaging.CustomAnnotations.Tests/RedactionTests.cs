using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Imaging.CustomAnnotations;
using Imaging.CustomAnnotations.RedactionHandlers;
using Vintasoft.Imaging;
using Vintasoft.Imaging.Annotation;
using Vintasoft.Imaging.Annotation.UI;
using Xunit;

namespace ImagingCustomAnnotations.Tests
{
    public class RedactionTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "041tests_" + Guid.NewGuid().ToString("N"));

        public RedactionTests() { Directory.CreateDirectory(_dir); }
        /// <summary>
        /// Any failure to delete is ignored, so cleanup never fails a test.
        /// </summary>
        public void Dispose() { try { Directory.Delete(_dir, true); } catch { } }

        /// <summary>A white 200x200 page at 96 DPI (DIP space = pixels), loaded as the producer loads pages.</summary>
        private (ImageCollection, VintasoftImage) WhitePage()
        {
            string file = Path.Combine(_dir, Guid.NewGuid().ToString("N") + ".png");
            using (var bmp = new Bitmap(200, 200))
            {
                bmp.SetResolution(96, 96);
                using (var g = Graphics.FromImage(bmp)) g.Clear(Color.White);
                bmp.Save(file, ImageFormat.Png);
            }
            var images = new ImageCollection();
            images.Add(file);
            return (images, images[0]);
        }

        /// <summary>A one-page PDF (200x200 points), rendered at 72 DPI so page points are pixels.</summary>
        private (ImageCollection, VintasoftImage) PdfPage()
        {
            string pdf = "%PDF-1.4\n1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n" +
                         "2 0 obj << /Type /Pages /Count 1 /Kids [3 0 R] >> endobj\n" +
                         "3 0 obj << /Type /Page /Parent 2 0 R /MediaBox [0 0 200 200] >> endobj\ntrailer << /Root 1 0 R >>\n%%EOF\n";
            var images = new ImageCollection();
            images.SetRenderingSettings(new RenderingSettings(new Resolution(72, 72)));
            images.Add(new MemoryStream(Encoding.ASCII.GetBytes(pdf)), true);
            return (images, images[0]);
        }

        /// <summary>
        /// Burning writes into the image itself, so later reads of the same image see the burned
        /// pixels.
        /// </summary>
        private static Color Burn(ImageCollection images, VintasoftImage image, AnnotationDataCollection list, int x, int y)
        {
            var controller = new AnnotationDataController(images);
            var target = controller.GetAnnotations(image);
            target.AddRange(list.ToArray());
            new AnnotationViewController(controller).BurnAnnotationCollectionOnImage(image);
            using (var bmp = image.GetAsBitmap()) return bmp.GetPixel(x, y);
        }

        /// <summary>
        /// The box covers pixels 50 to 89 on both axes of a 96 DPI page.
        /// </summary>
        private static RedactionAnnotationData Box(Color fill, Guid reason) => new RedactionAnnotationData
        {
            Location = new PointF(50, 50), Size = new SizeF(40, 40), FillBrush = new AnnotationSolidBrush(fill), ReasonId = reason,
        };

        [Fact]
        public void Redact_rectangle_burns_an_opaque_box_in_place_of_the_mark()
        {
            var (images, image) = WhitePage();
            using (images)
            {
                var list = new AnnotationDataCollection();
                var mark = Box(Color.FromArgb(80, 255, 0, 0), Guid.NewGuid());
                list.Add(mark);
                list.Add(new LineAnnotationData { StartPoint = new PointF(150, 150), EndPoint = new PointF(190, 190) });

                // The fifth argument true makes the 80-alpha red come out fully opaque below.
                var result = new RedactionHandler().Redact(image, list, new Dictionary<Guid, string>(), false, true);

                Assert.Equal(RedactionHandler.Result.ErrorTypes.Successful, result.ErrorType);
                Assert.DoesNotContain(mark, list);
                // The mark is replaced, not kept: the line plus one new text box make the two
                // items.
                Assert.Equal(2, list.Count);
                var box = list.OfType<TextAnnotationData>().Single();
                Assert.Equal(new SizeF(40, 40), box.Size);
                Color inside = Burn(images, image, list, 50, 50);
                // Pixel (50,50) is the box's top-left corner, so the box starts exactly at the
                // mark's location.
                Assert.Equal(Color.FromArgb(255, 255, 0, 0).ToArgb(), inside.ToArgb());
                using (var bmp = image.GetAsBitmap())
                    Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(10, 10).ToArgb());
            }
        }

        [Fact]
        public void Redact_see_through_and_black_and_white_change_the_box_colour()
        {
            var (images, image) = WhitePage();
            using (images)
            {
                var list = new AnnotationDataCollection { };
                list.Add(Box(Color.FromArgb(80, 255, 0, 0), Guid.NewGuid()));
                Assert.Equal(RedactionHandler.Result.ErrorTypes.Successful,
                    new RedactionHandler().Redact(image, list, new Dictionary<Guid, string>(), false, false).ErrorType);
                Color seeThrough = Burn(images, image, list, 50, 50);
                Assert.Equal(255, seeThrough.R);
                // The 80-alpha red stays see-through over white. Green is about 255 - 80 = 175,
                // while red stays 255.
                Assert.InRange(seeThrough.G, 150, 200);
            }

            (images, image) = WhitePage();
            using (images)
            {
                var list = new AnnotationDataCollection();
                list.Add(Box(Color.Red, Guid.NewGuid()));
                new RedactionHandler().Redact(image, list, new Dictionary<Guid, string>(), true, true);
                // With the fourth argument true, even a red fill burns as black.
                Assert.Equal(Color.Black.ToArgb(), Burn(images, image, list, 50, 50).ToArgb());
            }
        }

        [Fact]
        public void Redact_reports_empty_and_unredacted_collections_and_boxes_polygons_outside_pdf()
        {
            var (images, image) = WhitePage();
            using (images)
            {
                var handler = new RedactionHandler();
                // The empty check comes first, so an empty collection never reaches the search for
                // redaction marks.
                Assert.Equal(RedactionHandler.Result.ErrorTypes.AnnotationCollectionEmpty,
                    handler.Redact(image, new AnnotationDataCollection(), new Dictionary<Guid, string>(), false).ErrorType);

                var other = new AnnotationDataCollection();
                other.Add(new RectangleAnnotationData());
                // A collection holding only other annotation types is reported separately from an
                // empty one.
                Assert.Equal(RedactionHandler.Result.ErrorTypes.NoRedactionAnnotationsFound,
                    handler.Redact(image, other, new Dictionary<Guid, string>(), false).ErrorType);

                // outside a PDF a polygon mark goes to the image handler, which boxes it
                var polygon = new AnnotationDataCollection();
                polygon.Add(new PolygonRedactionAnnotationData { Points = new[] { new PointF(10, 10), new PointF(60, 10), new PointF(10, 60) }, FillBrush = new AnnotationSolidBrush(Color.Blue) });
                var result = handler.Redact(image, polygon, new Dictionary<Guid, string>(), false);
                Assert.Equal(RedactionHandler.Result.ErrorTypes.Successful, result.ErrorType);
                // The box is the bounding box of the points: 60 - 10 = 50 on each axis.
                Assert.Equal(new SizeF(50, 50), polygon.OfType<TextAnnotationData>().Single().Size);
                // (20,20) is inside both the triangle and its box.
                Assert.Equal(Color.Blue.ToArgb(), Burn(images, image, polygon, 20, 20).ToArgb());
            }
        }

        [Fact]
        public void Redact_on_a_pdf_page_draws_rectangle_and_polygon_into_the_page()
        {
            var (images, image) = PdfPage();
            using (images)
            {
                var reason = Guid.NewGuid();
                var list = new AnnotationDataCollection();
                // 96 DIP per inch, page rendered at 72: DIP (x) lands on pixel x * 0.75
                list.Add(new RedactionAnnotationData { Location = new PointF(60, 60), Size = new SizeF(40, 40), FillBrush = new AnnotationSolidBrush(Color.Black), ReasonId = reason });
                list.Add(new PolygonRedactionAnnotationData
                {
                    Points = new[] { new PointF(150, 150), new PointF(250, 150), new PointF(250, 250), new PointF(150, 250) },
                    FillBrush = new AnnotationSolidBrush(Color.Blue),
                });

                using (var handler = new RedactionHandler())
                {
                    var result = handler.Redact(image, list, new Dictionary<Guid, string> { { reason, "Privileged" } }, false);
                    Assert.Equal(RedactionHandler.Result.ErrorTypes.Successful, result.ErrorType);
                }
                // On a PDF page every mark is drawn into the page and removed, with no text box
                // left behind. The image path leaves one.
                Assert.Equal(0, list.Count);

                // Re-render so the checked pixels come from the PDF content the handler wrote.
                image.Reload(true);
                using (var bmp = image.GetAsBitmap())
                {
                    Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(34, 34).ToArgb());
                    Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(150, 150).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(5, 195).ToArgb());
                }
            }
        }

        [Fact]
        public void ConvertToGrayUseColorBlending_keeps_the_page_content()
        {
            var (images, image) = PdfPage();
            using (images)
            {
                var page = Vintasoft.Imaging.Pdf.PdfDocumentController.GetPageAssociatedWithImage(image);
                // At 72 DPI the square in page points covers pixels 50 to 150, with (100,100) at
                // its centre.
                using (var g = Vintasoft.Imaging.Pdf.Drawing.PdfGraphics.FromPage(page))
                    g.FillRectangle(new Vintasoft.Imaging.Pdf.Drawing.PdfBrush(Color.Black), new RectangleF(50, 50, 100, 100));

                Imaging.CustomAnnotations.Helpers.VintasoftHelper.ConvertToGrayUseColorBlending(image);

                image.Reload(true);
                using (var bmp = image.GetAsBitmap())
                    Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(100, 100).ToArgb());
            }
        }

        [Fact]
        public void MergeOverlappingRect_outlines_two_overlapping_boxes_as_one_polygon()
        {
            // Two 10x10 squares, the second offset by 5, overlap in a 5x5 corner and form an
            // eight-cornered outline.
            var outline = MergeOverlappingRect.MergeRectangles(new List<RectangleF>
            {
                new RectangleF(0, 0, 10, 10), new RectangleF(5, 5, 10, 10),
            });

            var expected = new[] { new PointF(0, 0), new PointF(10, 0), new PointF(10, 5), new PointF(15, 5), new PointF(15, 15), new PointF(5, 15), new PointF(5, 10), new PointF(0, 10) };
            // a closed outline: the first corner is repeated at the end
            Assert.Equal(outline[0], outline[outline.Count - 1]);
            // Both sides are sorted, so the starting corner and winding direction of the outline
            // do not matter.
            Assert.Equal(expected.OrderBy(p => p.X).ThenBy(p => p.Y), outline.Take(outline.Count - 1).OrderBy(p => p.X).ThenBy(p => p.Y));

            // The fitter gets a copy, so whatever it does to its list leaves outline as checked
            // above.
            var fitter = MergeOverlappingRect.CreateFitter(new List<PointF>(outline));
            // 8x4 fits inside either square.
            RectangleF fit = fitter.Find(8, 4);
            Assert.False(fit.IsEmpty);
            Assert.True(fit.Width >= 8 && fit.Height >= 4);
            // 20x20 is larger than the outline's 15x15 bounds, so nothing fits.
            Assert.True(fitter.Find(20, 20).IsEmpty);
        }
    }
}
