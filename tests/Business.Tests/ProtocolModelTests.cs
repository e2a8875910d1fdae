/*
 * Checks that ProtocolList's name indexer returns the first of two same-named protocols and throws
 * ArgumentException for an unknown name.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Valvabex.Protocols;
using Xunit;

namespace Business.Tests
{
	public class ProtocolModelTests
	{
		[Fact]
		public void ProtocolListFindsFirstByNameAndThrowsForMissing()
		{
			var first = new Protocol { Name = "Run" };
			var list = new ProtocolList { first, new Protocol { Name = "Run" } };

			Assert.Same(first, list["Run"]);
			Assert.Throws<ArgumentException>(() => list["Missing"]);
		}
	}
}
