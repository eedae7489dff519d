// Stand-in for VintaSoft Annotation: the annotation collection of an image and the controllers
// that hold one collection per image and burn it onto the image.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Vintasoft.Imaging.Annotation.UI;

namespace Vintasoft.Imaging.Annotation
{
    public class AnnotationDataCollection : IEnumerable<AnnotationData>, IDisposable
    {
        private readonly List<AnnotationData> _items = new List<AnnotationData>();

        public int Count => _items.Count;
        public AnnotationData this[int index] => _items[index];

        public void Add(AnnotationData item) => _items.Add(item);
        public void AddRange(AnnotationData[] items) => _items.AddRange(items);
        public bool Remove(AnnotationData item) => _items.Remove(item);
        public bool Contains(AnnotationData item) => _items.Contains(item);
        public void Clear() => _items.Clear();

        public void ClearAndDisposeItems()
        {
            foreach (var item in _items) item.Dispose();
            _items.Clear();
        }

        /// <summary>
        /// Adds the annotations serialized in the stream (one annotation or an array, in the .NET
        /// binary serialization format). Coordinates are device independent, so the resolution
        /// changes nothing.
        /// </summary>
        public void AddFromStream(Stream stream, Resolution resolution)
        {
            object read = new BinaryFormatter().Deserialize(stream);
            if (read is AnnotationData single) _items.Add(single);
            else if (read is IEnumerable<AnnotationData> many) _items.AddRange(many);
            else throw new ImagingException("The stream holds no annotations.");
        }

        public IEnumerator<AnnotationData> GetEnumerator() => new List<AnnotationData>(_items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() { }
    }
}

namespace Vintasoft.Imaging.Annotation.UI
{
    public class AnnotationDataController : IDisposable
    {
        private readonly Dictionary<VintasoftImage, AnnotationDataCollection> _collections = new Dictionary<VintasoftImage, AnnotationDataCollection>();

        public AnnotationDataController(ImageCollection images) { Images = images; }

        public ImageCollection Images { get; }

        public AnnotationDataCollection GetAnnotations(VintasoftImage image)
        {
            lock (_collections)
            {
                if (!_collections.TryGetValue(image, out var collection))
                    _collections[image] = collection = new AnnotationDataCollection();
                return collection;
            }
        }

        public void Dispose() { lock (_collections) _collections.Clear(); }
    }

    public class AnnotationViewController : IDisposable
    {
        public AnnotationViewController(AnnotationDataController dataController) { DataController = dataController; }

        public AnnotationDataController DataController { get; }

        /// <summary>Draws every annotation of the image's collection into its pixels.</summary>
        public void BurnAnnotationCollectionOnImage(VintasoftImage image)
        {
            var collection = DataController.GetAnnotations(image);
            AnnotationBurner.Burn(image, collection);
        }

        public void Dispose() { }
    }

    internal static class AnnotationBurner
    {
        public static void Burn(VintasoftImage image, IEnumerable<AnnotationData> annotations)
        {
            image.Rasterize();
            var resolution = image.Resolution;
            using (var g = Graphics.FromImage(image.Bitmap))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                g.ScaleTransform(resolution.Horizontal / 96f, resolution.Vertical / 96f);
                var surface = new DrawingSurface(resolution);
                foreach (var data in annotations)
                    AnnotationViewFactory.CreateView(data).Draw(g, surface);
            }
        }
    }
}
