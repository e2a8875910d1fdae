/*
 * Sends exceptions across a simulated wire by writing the transfer object with
 * DataContractSerializer into a memory stream and reading it back. This checks that the exception
 * type, message and attached metadata survive the trip, both in a Fault and in
 * TimeStampedParameters.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using Valvabex.Generics;
using Valvabex.Generics.Exceptions;
using Valvabex.Generics.Extensions;
using Xunit;

namespace Generics.Tests
{
    public class FaultTests
    {
        [Fact]
        public void FaultCarriesExceptionTypeAndMetaDataAcrossTheWire()
        {
            var cause = new ArgumentException("bad port");
            // The metadata is attached before the conversion, so it has to ride inside the fault
            // to be read back at the end.
            cause.AttachData(new ExceptionMetaData { ExceptionCode = "E42", Origin = ExceptionMetaDataOrigin.App });

            var fault = Assert.Throws<FaultException<Fault>>(() => FaultExceptions.ThrowAsFault(cause));
            Assert.Equal(FaultType.Argument, fault.Detail.Type);

            var serializer = new DataContractSerializer(typeof(Fault));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, fault.Detail);
            // Rewound so that ReadObject starts at the serialized XML rather than at its end.
            stream.Position = 0;
            var received = (Fault)serializer.ReadObject(stream);

            // The exception is rebuilt from the deserialized copy only, with the same type and
            // message as the original.
            var rebuilt = Assert.Throws<ArgumentException>(() => FaultExceptions.ThrowAsException(received));
            Assert.Equal("bad port", rebuilt.Message);
            var metaData = new ExceptionMetaData(rebuilt);
            Assert.Equal("E42", metaData.ExceptionCode);
            Assert.Equal(ExceptionMetaDataOrigin.App, metaData.Origin);
        }

        [Fact]
        public void ParametersFromExceptionCrossTheWire()
        {
            var serializer = new DataContractSerializer(typeof(TimeStampedParameters));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, new TimeStampedParameters(new ArgumentException("bad port")));
            stream.Position = 0;
            var received = (TimeStampedParameters)serializer.ReadObject(stream);

            // The exception is flattened into named parameters: its message under Message and its
            // short type name under Type.
            Assert.Equal("bad port", received.Parameters["Message"].AsString);
            Assert.Equal("ArgumentException", received.Parameters["Type"].AsString);
        }
    }
}
