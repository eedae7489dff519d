/*
 * Describes a font by face name, height and attributes. The defaults are Arial, height 20 and
 * Normal. Attributes can be set only through the internal constructor, and they are left out of
 * JSON together with ShortFontFace.
 */
using System;
using OILink.API;
using Newtonsoft.Json;

namespace OutsideIn
{
    public class FontInfo : IFontInfo
    {
        private FontAttributeValues m_FontAttrs = FontAttributeValues.Normal;
        [JsonIgnore]
        public FontAttributeValues FontAttrs
        {
            get { return m_FontAttrs; }
        }

        private string m_FontFace = "Arial";
        public string FontFace
        {
            get { return m_FontFace; }
            set { m_FontFace = value; }
        }

        [JsonIgnore]
        public string ShortFontFace
        {
            get
            {
                // A name longer than 40 characters is cut to its first 39, so a 45-character face
                // gives 39. A name of exactly 40 characters is returned whole.
                if (m_FontFace.Length > 40)
                    return m_FontFace.Substring(0, 39);
                else
                    return m_FontFace;
            }
        }

        private Int16 m_Height = 20;
        public Int16 Height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }


        /// <summary>
        /// Keeps all the field defaults.
        /// </summary>
        public FontInfo()
        {

        }

        public FontInfo(String fontface, Int16 height)
        {
            m_FontFace = fontface;
            m_Height = height;
            m_FontAttrs = FontAttributeValues.Normal;
        }

        internal FontInfo(String fontface, Int16 height, FontAttributeValues attrs)
        {
            m_FontFace = fontface;
            m_Height = height;
            m_FontAttrs = attrs;
        }
    }
}
