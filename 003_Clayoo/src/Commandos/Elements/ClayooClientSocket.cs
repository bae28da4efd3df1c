/*
 * Network client socket that wraps the product and a kernel version into the base socket's product
 * descriptor, and supplies empty elements settings.
 */
using IXVANOR.Product;
using IXVANORRhino.Network;

namespace Clayoo.Commandos.Elements
{
	public class ClayooClientSocket : ClientSocket
	{
		public ClayooClientSocket(IxvanorProduct product, string kernelVersion) : base(new IxvanorProductWithKernel(product, kernelVersion))
		{
		}

		protected override string GetElementsSettings()
		{
			return string.Empty;
		}
	}
}
