/*
 * Records that build the bulk activation request XML by string concatenation. Each ToString writes
 * its own element and embeds its children's ToString output, so the product key list and the
 * attribute list each produce one wrapper element holding one child element per entry. Values are
 * placed between tags in their default text form. Constructors start lists empty and strings as
 * empty strings, so an untouched object still renders every tag with empty content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IXVARO.Licensing.Sentinel.Ems.Activation
{
    #region Product Key Classes
    /// <summary>
    /// This class represents the ActivationProductKeys xml node.
    /// </summary>
    internal sealed record ActivationProductKeys
    {
        /// <summary>
        /// Because this is a record, equality compares this list by reference, not by its items.
        /// </summary>
        public IList<ActivationProductKey> ActivationProductKey { get; set; }

	    public ActivationProductKeys()
        {
            ActivationProductKey = new List<ActivationProductKey>();
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("<activationProductKeys>");
            // An empty list yields just "<activationProductKeys></activationProductKeys>"; each
            // key is appended through its own ToString.
            foreach (var choice in ActivationProductKey)
            {
                builder.Append(choice);
            }
            builder.Append("</activationProductKeys>");
            return builder.ToString();
        }
    }

    internal sealed record ActivationProductKey
    {
        public ActivationProductKey()
        {
            ActivationComments = string.Empty;
            PkId = string.Empty;
        }

        public string ActivationComments { get; set; }
        public int ActivationQuantity { get; set; }
        public string PkId { get; set; }

        public override string ToString()
        {
            // Example: quantity 2 and PkId "P1" with no comments give
            // <activationQuantity>2</activationQuantity><pkId>P1</pkId><activationComments></activationComments>
            // inside the activationProductKey element.
            return $"<activationProductKey><activationQuantity>{ActivationQuantity}</activationQuantity>" +
                $"<pkId>{PkId}</pkId><activationComments>{ActivationComments}</activationComments></activationProductKey>";
        }
    }
    #endregion

    #region Attribute Classes
    /// <summary>
    /// This class represents the ActivationAttributes xml node.
    /// </summary>
    internal sealed record ActivationAttributes
    {
        public ActivationAttributes()
        {
            ActivationAttribute = new List<ActivationAttribute>();
        }

        public IList<ActivationAttribute> ActivationAttribute { get; set; }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("<activationAttributes>");
            foreach (var choice in ActivationAttribute)
            {
                builder.Append(choice);
            }
            builder.Append("</activationAttributes>");
            return builder.ToString();
        }
    }

    /// <summary>
    /// This class represents the ActivationAttribute xml node.
    /// </summary>
    internal sealed record ActivationAttribute
    {
        public ActivationAttribute()
        {
            Name = string.Empty;
            Value = string.Empty;
        }

        public AssociatedAttribute AssociatedAttribute { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            // The constructor leaves AssociatedAttribute null, and interpolating null writes
            // nothing, so in that case the element holds only name and value.
            return $"<activationAttribute><name>{Name}</name><value>{Value}</value>{AssociatedAttribute}</activationAttribute>";
        }
    }

    /// <summary>
    /// This class represents the AssociatedAttribute xml node.
    /// </summary>
    internal sealed record AssociatedAttribute
    {
        public AssociatedAttribute()
        {
            Name = string.Empty;
            Value = string.Empty;
        }

        public bool Mandatory { get; set; }
        public string Name { get; set; }
        public bool ReadOnly { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            // The bools render through bool.ToString, so the text is "True" or "False" with a
            // capital letter, e.g. <readOnly>False</readOnly>.
            return $"<associatedAttribute><name>{Name}</name><value>{Value}</value>" +
                $"<readOnly>{ReadOnly}</readOnly><mandatory>{Mandatory}</mandatory></associatedAttribute>";
        }
    }
    #endregion
}
