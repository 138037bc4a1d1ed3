namespace vcdbaPSlib
{
	using System.Xml;
	using System.Xml.XPath;

	/// <summary>
	/// Holds XML documents; the methods below report success without reading or clearing anything.
	/// </summary>
	public class XMLSync
	{
		XmlDocument[] XMLDocs = new XmlDocument[0];
		public XmlDocument XMLDoc;

		public bool GetXML(string file)
		{
			return (true);
		}
		public bool ClearXML()
		{
			// XMLDocs starts empty, so a new instance has nothing to clear.
			int max = XMLDocs.Length;
			for (int i=0; i < max; i++)
			{
			};
			return(true);
		}
	}
}
