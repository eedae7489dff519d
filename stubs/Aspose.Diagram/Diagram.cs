// Stand-in for Aspose.Diagram (Diagram, DocumentProps, CustomProp), as the metadata reader (011)
// calls it. Visio's binary .vsd/.vss/.vst formats have no reader here: opening one is refused, so
// callers take their error path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Aspose.Diagram
{
    public partial class License
    {
        /// <summary>No licence file ships, so a licence name is not found (AsposeStandIn.LicenseRefusal).</summary>
        public void SetLicense(string licenseName) => throw AsposeStandIn.LicenseRefusal.NotFound(licenseName);
    }

    public enum PropType { String, Number, Date, Boolean, Duration, Currency }

    public class CustomValue
    {
        public DateTime ValueDate { get; set; }
        public string ValueString { get; set; }
        public double ValueNumber { get; set; }
        public bool ValueBool { get; set; }
    }

    public class CustomProp
    {
        public string Name { get; set; }
        public PropType PropType { get; set; }
        public CustomValue CustomValue { get; } = new CustomValue();
    }

    public class CustomPropCollection : IEnumerable<CustomProp>
    {
        private readonly List<CustomProp> _props = new List<CustomProp>();
        public IEnumerator<CustomProp> GetEnumerator() => _props.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DocumentProps
    {
        public string Keywords { get; set; }
        public string Creator { get; set; }
        public string Company { get; set; }
        public string Category { get; set; }
        public string Manager { get; set; }
        public string Title { get; set; }
        public string Subject { get; set; }
        public string Template { get; set; }
        public DateTime TimeCreated { get; set; }
        public DateTime TimeSaved { get; set; }
        public DateTime TimePrinted { get; set; }
        public CustomPropCollection CustomProps { get; } = new CustomPropCollection();
    }

    public partial class Diagram
    {
        public Diagram(Stream stream)
        {
            throw new NotSupportedException("Visio drawings cannot be read: no Visio engine is available.");
        }

        public DocumentProps DocumentProps { get; } = new DocumentProps();
    }
}
