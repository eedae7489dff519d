/*
 * COM-visible entry point that hands out extractors. Its constructor first installs the assembly
 * resolve handler. GetHiddenTextExtractor then returns a new Excel, PowerPoint or Word instance on
 * every call, and throws for None or for any value outside those three.
 */
using System;
using System.Runtime.InteropServices;

namespace IxvaroHiddenTextExtractor;

[ComVisible(true)]
[Guid("58E24CE9-C711-41da-AFB5-6BBD31DB13FB")]
[ClassInterface(ClassInterfaceType.AutoDual)]
public class HiddenTextExtractorFactory
{
    public HiddenTextExtractorFactory()
    {
        AssemblyInitializer.Initialize();
    }

    public ITextExtractor GetHiddenTextExtractor(HiddenTextExtractorType type)
    {
        ITextExtractor? retVal = null;
        if (type == HiddenTextExtractorType.None)
        {
            throw new Exception("Invalid hidden text extractor specified.");
        }

        switch (type)
        {
            case HiddenTextExtractorType.Excel:
                retVal = new Excel();
                break;
            case HiddenTextExtractorType.PowerPoint:
                retVal = new PowerPoint();
                break;
            case HiddenTextExtractorType.Word:
                retVal = new Word();
                break;
            default:
                throw new Exception("Invalid extractor type.");
        }

        return retVal;
    }
}
