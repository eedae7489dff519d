/*
 * Turns an exception into XML by reflection: an Exception element with a Class attribute, then one
 * Property element for each public property of its runtime type. Exceptions found in property
 * values become nested Exception elements, non-string enumerables become Collection elements whose
 * items are converted the same way, and any other value is added to the element as is. The string
 * overloads return "<null/>" for a null exception.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Xml.Linq;

namespace IXVARO.Analytics.Common.ExtensionMethods
{
	public static class ExceptionExtensions
	{
		public static string ToXmlString(this Exception ex)
		{
			return ex.ToXmlString(SaveOptions.None);
		}

		public static string ToXmlString(this Exception ex, SaveOptions options)
		{
			if (ex == null)
			{
				return "<null/>";
			}

			return ex.ToXml().ToString(options);
		}

		public static XElement ToXml(this Exception ex)
		{
			Type exType = ex.GetType();

			var retVal = new XElement("Exception");
			retVal.Add(new XAttribute("Class", exType.Name));

			// InnerException recurses through this same method, and Data turns into a Collection
			// of its entries.
			foreach (PropertyInfo prop in exType.GetProperties())
			{
				object content = prop.GetValue(ex, null);
				retVal.Add(GetXml(prop, content));
			}

			return retVal;
		}

		private static XElement GetXml(PropertyInfo prop, object content)
		{
			var retVal = new XElement("Property");
			retVal.Add(new XAttribute("Name", prop.Name));
			retVal.Add(GetXml(content));

			return retVal;
		}

		private static object GetXml(object content)
		{
			XElement element;

			if (TryGetValAsException(content, out element))
			{
				return element;
			}

			if (TryGetValAsEnumerable(content, out element))
			{
				return element;
			}

			return content;
		}

		private static bool TryGetValAsException(object content, out XElement elem)
		{
			var convertedEx = content as Exception;

			elem = convertedEx != null
				? convertedEx.ToXml()
				: null;

			return elem != null;
		}

		private static bool TryGetValAsEnumerable(object content, out XElement elem)
		{
			var col = content as IEnumerable;

			// Strings are excluded so they stay text rather than a Collection of characters.
			if (col != null && !(content is string))
			{
				elem = new XElement("Collection");

				foreach (object item in col)
				{
					elem.Add(GetXml(item));
				};
			}
			else
			{
				elem = null;
			}

			return elem != null;
		}
	}
}
