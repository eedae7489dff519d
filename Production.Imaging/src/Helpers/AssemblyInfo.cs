using System;
using System.IO;
using System.Reflection;

namespace Production.Imaging.Helpers
{
    /// <summary>
    /// Helpers to obtain assembly information
    /// </summary>
    public class AssemblyInfo
    {
        #region | Fields |

        private static readonly Assembly _assembly;

        #endregion

        #region | Constructor |

        /// <summary>
        /// AssemblyInfo default constructor
        /// </summary>
        static AssemblyInfo()
        {
            _assembly = Assembly.GetExecutingAssembly();
        }
        #endregion

        #region | Properties |

        /// <summary>
        /// Get the Product Title attribute if assigned or the Assembly Name
        /// </summary>
        public static string ProductTitle => GetAttributeValue<AssemblyTitleAttribute>(b => b.Title, Path.GetFileNameWithoutExtension(_assembly.CodeBase));

        /// <summary>
        /// Get the value from the Version attribute of the assembly
        /// </summary>
        public static string Version
        {
            get
            {
                var name = _assembly.GetName().Version;
                return name != null ? name.ToString() : "1.0.0.0";
            }
        }

        /// <summary>
        /// Get value from the Description attribute of the assembly
        /// </summary>
        public static string Description => GetAttributeValue<AssemblyDescriptionAttribute>(a => a.Description);

        /// <summary>
        /// Get value from the Product attribute of the assembly
        /// </summary>
        public static string Product => GetAttributeValue<AssemblyProductAttribute>(a => a.Product);

        /// <summary>
        /// Get value from the Copyright attribute of the assembly
        /// </summary>
        public static string Copyright => GetAttributeValue<AssemblyCopyrightAttribute>(a => a.Copyright);

        /// <summary>
        /// Get value from the Company attribute of the assembly
        /// </summary>
        public static string Company => GetAttributeValue<AssemblyCompanyAttribute>(a => a.Company);

        #endregion

        #region | Function |
        private static string GetAttributeValue<TAttr>(Func<TAttr, string> resolveFunc, string defaultResult = null) where TAttr : Attribute
        {
            var attributes = _assembly.GetCustomAttributes(typeof(TAttr), false);

            return attributes.Length == 0 ? defaultResult : resolveFunc.Invoke((TAttr)attributes[0]);
        }

        #endregion
    }
}
