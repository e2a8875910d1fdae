/*
 * Gives the test doubles a channel by calling ChannelFactory.Connect with the PortSim name.
 */
using Valvabex.Communication;

namespace TestFixture
{
	public class DummyChannel
	{
		public static Valvabex.Communication.Channel Create()
		{
			return Valvabex.Communication.ChannelFactory.Connect("PortSim");
		}
	}
}
