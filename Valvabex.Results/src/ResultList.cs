/*
 * List of Result serialized as a plain collection contract in the empty namespace.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Valvabex.Results
{
	[CollectionDataContract(Namespace = "")]
	public class ResultList :
		List<Result>
	{
		public ResultList()
			: base()
		{ }

	}
}
