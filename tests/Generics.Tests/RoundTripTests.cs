/*
 * Round-trips a small ParameterList through XML, through an encrypted file, through deflate
 * compression and through Pack/Unpack, and round-trips a string through encryption. Sample builds
 * a fresh list each time with an int, a string and a Hidden int array, so both the array's value
 * and its attribute can be checked after each trip.
 */
using System;
using System.IO;
using Valvabex.Generics;
using Xunit;

namespace Generics.Tests
{
    public class RoundTripTests
    {
        private static ParameterList Sample()
        {
            var list = new ParameterList();
            list.AddAsParameter("Count", 7);
            list.AddAsParameter("Name", "tray");
            // The parameter is added directly so that the Hidden attribute travels with it.
            list.Add(new Parameter { Name = "Flags", Value = new[] { 1, 2 }, Attributes = ParameterAttributes.Hidden });
            return list;
        }

        [Fact]
        public void SerializationXmlAndEncryptedFileRoundTrip()
        {
            var fromXml = Serialization.FromXML<ParameterList>(Serialization.ToXML(Sample()));
            Assert.Equal(7, fromXml["Count"].AsInt);
            Assert.Equal(new[] { 1, 2 }, fromXml["Flags"].AsTypeOf<int[]>());
            Assert.Equal(ParameterAttributes.Hidden, fromXml["Flags"].Attributes);

            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            try
            {
                Serialization.ToFile(file, Sample(), "phrase");
                var fromFile = Serialization.FromFile<ParameterList>(file, "phrase");
                Assert.Equal("tray", fromFile["Name"].AsString);
                // Reading with another passphrase must throw, though the exception type is left
                // open.
                Assert.ThrowsAny<Exception>(() => Serialization.FromFile<ParameterList>(file, "other"));
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void CompressionRoundTrip()
        {
            var text = new string('a', 1000) + "end";
            var deflated = Compression.Deflate(text);
            // A thousand repeated characters compress well, so the deflated result is shorter than
            // the text.
            Assert.True(deflated.Length < text.Length);
            Assert.Equal(text, Compression.InflateIntoString(deflated));

            var unpacked = Sample().Pack().Unpack<ParameterList>();
            Assert.Equal(7, unpacked["Count"].AsInt);
        }

        [Fact]
        public void EncryptionRoundTripDependsOnKey()
        {
            var key = Guid.NewGuid();
            var cipher = Encryption.Encrypt("secret text", key);
            Assert.NotEqual("secret text", cipher);
            Assert.Equal("secret text", Encryption.Decrypt(cipher, key));
            // The keyless overloads must also round-trip with each other.
            Assert.Equal("secret text", Encryption.Decrypt(Encryption.Encrypt("secret text")));
            // A wrong key gives no exception, only text that differs from the original.
            Assert.NotEqual("secret text", Encryption.Decrypt(cipher, Guid.NewGuid()));
        }
    }
}
