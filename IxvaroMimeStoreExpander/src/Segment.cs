/*
 * Holds the five fields the DBX scanner read from one candidate block: its own offset, size, text
 * field, and next and previous offsets, where a previous of -1 marks a block stored without a back
 * link. All are fixed at construction; only Included changes, set by LinkSegments once the block
 * is threaded into a chain.
 */
namespace IxvaroMimeStoreExpander
{
    class Segment
    {
        private int objectMarker;
        private int segmentSize;
        private int textSize;
        private int ptrNext;
        private int ptrPrev;
        private bool included;

        public int ObjectMarker
        {
            get { return objectMarker; }
        }

        public int SegmentSize
        {
            get { return segmentSize; }
        }

        public int TextSize
        {
            get { return textSize; }
        }

        public int Next
        {
            get { return ptrNext; }
        }

        public int Previous
        {
            get { return ptrPrev; }
        }

        public bool Included
        {
            get { return included; }
            set { included = value; }
        }

        public Segment(int marker, int sSize, int tSize, int next, int previous)
        {
            objectMarker = marker;
            segmentSize = sSize;
            textSize = tSize;
            ptrNext = next;
            ptrPrev = previous;
            included = false;
        }

    }
}
