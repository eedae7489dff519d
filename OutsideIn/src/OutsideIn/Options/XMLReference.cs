/*
 * Pairs a reference method with the definition it points at. The defaults are NONE and an empty
 * string.
 */
using OutsideIn.Common;
using OutsideIn.Common.Interface;

namespace OutsideIn.Options
{
	/// <summary>
	/// Summary description for XMLReference.
	/// </summary>
	public class XMLReference
	{
		public enum ReferenceMethodValue {XSD=11, DTD=10, NONE=12}
		
		private ReferenceMethodValue m_ReferenceMethod;

		private string m_DefinitionReference;
		
		public ReferenceMethodValue ReferenceMethod
		{
			get {return m_ReferenceMethod;}
			set {m_ReferenceMethod = value;}
		}
		
		public string DefinitionReference
		{
			get {return m_DefinitionReference;}
			set {m_DefinitionReference = value;}
		}
		
		public XMLReference()
		{
			m_DefinitionReference = "";
			m_ReferenceMethod = ReferenceMethodValue.NONE;
		}
		
		/// <summary>
		/// Stores both arguments as given, without checking that Reference suits Method or is
		/// non-null.
		/// </summary>
		public XMLReference(ReferenceMethodValue Method, string Reference)
		{
			this.m_DefinitionReference = Reference;
			this.m_ReferenceMethod = Method;
		}
	}
}
