using System;
using System.Linq;
using System.ServiceModel;

using Valvabex.Generics;
using Valvabex.Metadata;
using Valvabex.Scripting;

namespace Valvabex.Results
{
	/// <summary>
	/// A result names the protocol it came from and carries metadata that drives its processing.
	/// IIdentifiableName supplies ID and Name.
	/// </summary>
	public interface IResult :
		IIdentifiableName,
		IOptimizeable
	{
		/// <summary>
		/// The guid of the IProtocol instance from which the result was derived.
		/// This should also be that of one of the product schemes parsed by the
		/// system.
		/// </summary>
		Guid ProtocolID { get; }

		/// <summary>
		/// The type information should contain the necessary meta-information to
		/// decide on all processing relevant to the object.
		/// </summary>
		Metadata.Result Metadata { get; set; }
	}
}
