using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.Dps.Compound
{
    public class PdfExpander : PdfExpanderBase
    {
        public override Expanders ExpanderType
        {
            get { return Expanders.PdfExpander; }
        }

        public override void ExpandAll(DpsDocument parentDoc, byte[] parentBuffer)
        {
            //PDF extraction can be time consuming, so only run it on ole embeds
            if (!parentDoc.IsCompound) return;

            base.ExpandAll(parentDoc, parentBuffer);
        }
    }
}
