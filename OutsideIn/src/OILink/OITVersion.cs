/*
 * Holds a version string and a build timestamp, and splits the version into numeric major, minor
 * and revision parts. The constructor fills all of them, and afterwards nothing can change them
 * from outside.
 */
using OutsideIn.Common.Interface;
using System;

namespace OILink
{
    public class OITVersion : IOITVersion {
        private string m_VersionString;
        private DateTime m_BuildDateTime;
        public string VersionString {
            get {
                return m_VersionString;
            }
        }
        public DateTime BuildDateTime {
            get {
                return m_BuildDateTime;
            }
        }
        public int MajorVersion {
            get;
            private set;
        }
        public int MinorVersion {
            get;
            private set;
        }
        public int Revision {
            get;
            private set;
        }
        public OITVersion(string VersionNum, string DateInfo, string TimeInfo) {
            m_VersionString = VersionNum;
            // Date and time are joined with a space and parsed with the current culture's rules;
            // input that cannot be parsed makes the constructor throw.
            m_BuildDateTime = DateTime.Parse(DateInfo + " " + TimeInfo);
            string[] vnComponents = m_VersionString.Split('.');

            for (int i = 0; i < vnComponents.Length; i++) {
                int vnInt = 0;
                if( int.TryParse(vnComponents[i], out vnInt)) {
                    switch(i) {
                        case 0:
                            MajorVersion = vnInt;
                            break;
                        case 1:
                            MinorVersion = vnInt;
                            break;
                        case 2:
                            Revision = vnInt;
                            break;
                        default:
                            break;
                    }

                }

            }

        }


        public override string ToString() {
            return "Version = " + m_VersionString + "   Build Time = " + m_BuildDateTime.ToString();
        }

        public string ToShortVersionString() {
            // A missing or non-numeric part prints as 0, so "8" gives "8.0.0" and "8.x.2" gives
            // "8.0.2".
            return String.Format("{0}.{1}.{2}", MajorVersion, MinorVersion, Revision);
        }

    }
}
