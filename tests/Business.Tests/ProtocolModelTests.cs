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

		[Fact]
		public void FactoryGivesTheSameIdForTheSameNameAndRejectsEmptyCode()
		{
			var a = ProtocolFactory.GetFromCode("Prime", "d", "x = 1", ProtocolType.SamplePrep);
			var b = ProtocolFactory.GetFromCode("Prime", "d", "x = 2", ProtocolType.Python);

			Assert.Equal(a.ID, b.ID);
			Assert.Equal("Prime", a.DisplayName);
			// The engine only runs IronPython; sample-prep protocols must run as such.
			Assert.Equal(ProtocolType.IronPython, a.CodeType);
			Assert.ThrowsAny<Exception>(() => ProtocolFactory.GetFromCode("Prime", "d", "", ProtocolType.IronPython));
		}

		[Fact]
		public void AttributesAndCodeTypeSurviveDataContractRoundTrip()
		{
			var p = new Protocol { Name = "Svc", Code = "pass", CodeType = ProtocolType.SamplePrep,
				Attributes = ProtocolAttributes.Protected | ProtocolAttributes.SYNCHRONOUS | ProtocolAttributes.Customized };
			var s = new DataContractSerializer(typeof(Protocol));
			var ms = new MemoryStream();
			s.WriteObject(ms, p);
			ms.Position = 0;

			var back = (Protocol)s.ReadObject(ms);

			Assert.Equal(ProtocolAttributes.BuiltInForService | ProtocolAttributes.IsSyncTask | ProtocolAttributes.Customized, back.Attributes);
			Assert.Equal(ProtocolType.IronPython, back.CodeType);
		}
	}
}
