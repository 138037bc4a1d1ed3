namespace vcdbaPSlib
{
	using System.Security;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

	/// <summary>
	/// Adds no members of its own; the cryptography namespaces imported above are not used here.
	/// </summary>
	public class ExchSecondaryBSObj : BaseExchObject
	{
		public ExchSecondaryBSObj()
		{
		}
	}
}
