/*
 * Declares an empty subclass of BaseExchObject with only a parameterless constructor.
 */
namespace vcdbaPSlib
{
	public class ExchSecondaryBSObj : BaseExchObject
	{
		public ExchSecondaryBSObj()
		{
		}
	}
}
