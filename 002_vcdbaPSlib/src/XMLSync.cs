namespace vcdbaPSlib
{
	using System.Xml;
	using System.Xml.XPath;

	/// <summary>
	/// Holds XML documents; the methods below report success without reading or clearing anything.
	/// </summary>
	public class XMLSync
	{
		XmlDocument[] XMLDocs;
		public XmlDocument XMLDoc;

		public bool GetXML(string file)
		{
			return (true);
		}
		public bool ClearXML()
		{
			// XMLDocs is never assigned here, so this line throws NullReferenceException unless
			// the array was set elsewhere.
			int max = XMLDocs.Length;
			for (int i=0; i < max; i++)
			{
			};
			return(true);
		}
	}
}
