/*
 * Supplies the product title as a string decoded from the embedded resource buffer.
 */
namespace ActivationClient
{
	using Common.Licensing;

	public class DefaultProductInfo : ProductInfo
	{
		public override string ProductTitle
		{
			get
			{
				return StringResources.DecodeString(1656);
			}
		}
	}
}
