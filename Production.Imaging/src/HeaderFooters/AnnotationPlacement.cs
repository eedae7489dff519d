/*
 * Places up to three annotations (the Left, Center and Right entries of a SectionAnnotationInfo)
 * along one edge of an image and adds each placed one to a bag supplied by the caller. Each public
 * Calculate method picks one edge: top, bottom, left or right. The entries are placed in a fixed
 * order. Each later entry is checked against the earlier ones with Overlaps and, if their boxes
 * intersect, is moved away from the edge by the earlier entry's extent. Missing (null) entries are
 * skipped and never reach the bag.
 */
using Production.Imaging.Models;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using Vintasoft.Imaging.Annotation;

namespace Production.Imaging.HeaderFooters
{
    internal class AnnotationPlacement
    {
        #region Fields

        /// <summary>
        /// Supplies the three entries; their Location values are overwritten in place by the
        /// Calculate methods.
        /// </summary>
        private readonly SectionAnnotationInfo _sectionAnnInfo;
        /// <summary>
        /// Image dimensions against which edges and midpoints are computed.
        /// </summary>
        private readonly float _imageWidth;
        private readonly float _imageHeight;
        /// <summary>
        /// Owned by the caller; placed annotations are added here, so repeated Calculate calls add
        /// the same objects again.
        /// </summary>
        private readonly ConcurrentBag<AnnotationData> _annotationList;

        #endregion

        #region Constructor

        public AnnotationPlacement(SectionAnnotationInfo sai, float imageWidth, float imageHeight, ConcurrentBag<AnnotationData> list)
        {
            _sectionAnnInfo = sai;
            _imageWidth = imageWidth;
            _imageHeight = imageHeight;
            _annotationList = list;
        }

        #endregion

        #region Methods

        /// <summary>
        /// startOffset is not read; placement depends only on the image size and each annotation's
        /// size and bounding box.
        /// </summary>
        public void CalculateHeader(float startOffset)
        {
            HeaderPosition(_sectionAnnInfo);
        }

        public void CalculateFooter()
        {
            FooterPosition(_sectionAnnInfo);
        }

        /// <summary>
        /// headerHeight and footerHeight bound the vertical band, so side text is placed below the
        /// header and above the footer.
        /// </summary>
        public void CalculateLeftSide(float headerHeight, float footerHeight)
        {
            CalculateLeftPosition(_sectionAnnInfo, headerHeight, footerHeight);
        }

        public void CalculateRightSide(float headerHeight, float footerHeight)
        {
            CalculateRightPosition(_sectionAnnInfo, headerHeight, footerHeight);
        }

        /// <summary>
        /// A null placed entry counts as no overlap, so a missing neighbour never moves the current
        /// one. Both boxes are taken after their Location was set.
        /// </summary>
        private static bool Overlaps(AnnotationData placed, AnnotationData current)
        {
            return placed != null && placed.GetBoundingBox().IntersectsWith(current.GetBoundingBox());
        }

        /// <summary>
        /// Location is used as the annotation's centre, so half of Size positions an edge. For
        /// example, a left entry of size 100x20 gets X = 50, which puts its left edge at 0.
        /// </summary>
        private void HeaderPosition(SectionAnnotationInfo sai)
        {
            AnnotationData left = sai.Left;
            AnnotationData center = sai.Center;
            AnnotationData right = sai.Right;

            if (left != null)
            {
                // Reads the bounding box before the entry is moved, so the offset comes from
                // wherever the annotation currently sits.
                float offsetY = Math.Abs(left.GetBoundingBox().Y);
                left.Location = new PointF(left.Size.Width / 2f, left.Size.Height / 2f + offsetY);
                _annotationList.Add(left);
            }

            if (center != null)
            {
                float offsetY = Math.Abs(center.GetBoundingBox().Y);
                center.Location = new PointF(_imageWidth / 2f, center.Size.Height / 2f + offsetY);
                if (Overlaps(left, center))
                {
                    // Keeps X and moves the centre entry below the left one by the left entry's
                    // full height.
                    center.Location = new PointF(center.Location.X, left.Location.Y + left.Size.Height);
                }
                _annotationList.Add(center);
            }

            if (right != null)
            {
                // Aligns the right entry to the image's right edge, corrected by its bounding-box
                // X.
                float x = _imageWidth - right.Size.Width;
                float offsetY = Math.Abs(right.GetBoundingBox().Y);
                float offsetX = Math.Abs(right.GetBoundingBox().X);
                right.Location = new PointF(x + offsetX, right.Size.Height / 2f + offsetY);
                if (Overlaps(left, right))
                {
                    right.Location = new PointF(right.Location.X, left.Location.Y + left.Size.Height);
                }
                // Runs after the left check, so it uses the centre entry's possibly shifted Y and
                // may move the right entry further down.
                if (Overlaps(center, right))
                {
                    right.Location = new PointF(right.Location.X, center.Location.Y + center.Size.Height);
                }
                _annotationList.Add(right);
            }
        }

        /// <summary>
        /// Mirrors the header but works bottom-up: right is placed first, then centre, then left.
        /// Overlapping entries are moved upward by the height of the entry they hit.
        /// </summary>
        private void FooterPosition(SectionAnnotationInfo sai)
        {
            AnnotationData left = sai.Left;
            AnnotationData center = sai.Center;
            AnnotationData right = sai.Right;

            if (right != null)
            {
                float offsetX = Math.Abs(right.GetBoundingBox().X);
                right.Location = new PointF(_imageWidth - right.Size.Width + offsetX, _imageHeight - right.Size.Height);
                _annotationList.Add(right);
            }

            if (center != null)
            {
                center.Location = new PointF(_imageWidth / 2f, _imageHeight - center.Size.Height);
                if (Overlaps(right, center))
                {
                    // Subtracts the right entry's height from its Y, so the centre entry stacks
                    // above it.
                    center.Location = new PointF(center.Location.X, right.Location.Y - right.Size.Height);
                }
                _annotationList.Add(center);
            }

            if (left != null)
            {
                left.Location = new PointF(left.Size.Width / 2f, _imageHeight - left.Size.Height);
                if (Overlaps(right, left))
                {
                    left.Location = new PointF(left.Location.X, right.Location.Y - right.Size.Height);
                }
                if (Overlaps(center, left))
                {
                    left.Location = new PointF(left.Location.X, center.Location.Y - center.Size.Height);
                }
                _annotationList.Add(left);
            }
        }

        /// <summary>
        /// Uses Size.Height for X and Size.Width for the vertical half-extent, so the long side
        /// runs along the edge. Example: with imageHeight 1000, footerHeight 50 and size 200x30,
        /// the left entry gets (15, 850). The right entry sits just under the header and the centre
        /// entry sits at mid-height.
        /// </summary>
        private void CalculateLeftPosition(SectionAnnotationInfo sai, float headerHeight, float footerHeight)
        {
            AnnotationData left = sai.Left;
            AnnotationData center = sai.Center;
            AnnotationData right = sai.Right;

            if (left != null)
            {
                left.Location = new PointF(left.Size.Height / 2f, _imageHeight - footerHeight - left.Size.Width / 2f);
                _annotationList.Add(left);
            }

            if (center != null)
            {
                center.Location = new PointF(center.Size.Height / 2f, _imageHeight / 2f);
                if (Overlaps(left, center))
                {
                    // Moves inward (to larger X) by the left entry's height instead of changing Y.
                    center.Location = new PointF(center.Location.X + left.Size.Height, center.Location.Y);
                }
                _annotationList.Add(center);
            }

            if (right != null)
            {
                right.Location = new PointF(right.Size.Height / 2f, headerHeight + right.Size.Width / 2f);
                if (Overlaps(left, right))
                {
                    right.Location = new PointF(right.Location.X + left.Size.Height, right.Location.Y);
                }
                if (Overlaps(center, right))
                {
                    right.Location = new PointF(right.Location.X + center.Size.Height, right.Location.Y);
                }
                _annotationList.Add(right);
            }
        }

        /// <summary>
        /// The reverse of the left edge: the left entry goes near the top under the header, the
        /// right entry goes near the bottom above the footer, and overlaps move entries toward
        /// smaller X.
        /// </summary>
        private void CalculateRightPosition(SectionAnnotationInfo sai, float headerHeight, float footerHeight)
        {
            AnnotationData left = sai.Left;
            AnnotationData center = sai.Center;
            AnnotationData right = sai.Right;

            if (left != null)
            {
                left.Location = new PointF(_imageWidth - left.Size.Height, headerHeight + left.Size.Width / 2f);
                _annotationList.Add(left);
            }

            if (center != null)
            {
                center.Location = new PointF(_imageWidth - center.Size.Height, _imageHeight / 2f);
                if (Overlaps(left, center))
                {
                    center.Location = new PointF(center.Location.X - left.Size.Height, center.Location.Y);
                }
                _annotationList.Add(center);
            }

            if (right != null)
            {
                // Unlike the left edge, the full Size.Width is subtracted here, not half of it.
                right.Location = new PointF(_imageWidth - right.Size.Height, _imageHeight - footerHeight - right.Size.Width);
                if (Overlaps(left, right))
                {
                    right.Location = new PointF(right.Location.X - left.Size.Height, right.Location.Y);
                }
                if (Overlaps(center, right))
                {
                    right.Location = new PointF(right.Location.X - center.Size.Height, right.Location.Y);
                }
                _annotationList.Add(right);
            }
        }

        #endregion
    }
}
