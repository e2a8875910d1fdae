using Ionic.Zip;
using Valvabex.Generics.Windows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml;

namespace Valvabex.Generics
{
    /// <summary>
    /// Serialization utilities
    /// </summary>
    public static class Serialization
    {
        static Guid DefaultEncryptionKey = GuidFactory.FromString(typeof(Serialization), "Valvabex Default Key");

        #region TSV

        static void ToTSV(System.Text.StringBuilder buildTSV, IParameter parameter)
        {
            var asString = parameter.AsString;
            var sb = new StringBuilder();
            if (!String.IsNullOrEmpty(asString))
                foreach (var c in parameter.AsString.ToCharArray())
                    if (Char.IsControl(c))
                        sb.AppendFormat("\\U0x{0:X4}", (int)c);
                    else
                        sb.Append(c);
            buildTSV.AppendLine(parameter.Name + "\t" + sb.ToString() + "\t");
        }

        static void ToTSV(StringBuilder buildTSV, string pathParent, XmlNode node)
        {
            var Path = pathParent + "/" + node.Name;
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.Value != null)
                    ToTSV(buildTSV, new Parameter { Name = Path, Value = child.Value });
                ToTSV(buildTSV, Path, child);
            }
        }

        /// <summary>
        /// Serialize and return a TSV string from the provided object.
        /// </summary>
        /// <param name="ToSerialize">The object to be serialized in TSV</param>
        /// <remarks>A top-level created container using DataContractAttribute is expected. It may contain properties mapped from other classes, and those properties will also be serialized as long as they also use the DataMemberAttribute to identify the serialization connections.</remarks>
        /// <returns>A TSV string where all leaves from the XML tree root is printed as tab separated tag/value pairs per line</returns>
        public static string ToTSV(object ToSerialize)
        {
            if (ToSerialize is IOptimizeable)
                (ToSerialize as IOptimizeable).Optimize();

            var buildTSV = new StringBuilder();
            var doc = new XmlDocument();
            doc.Load(new StringReader(ToXML(ToSerialize)));
            ToTSV(buildTSV, string.Empty, doc as System.Xml.XmlNode);
            return buildTSV.ToString();
        }

        #endregion

        #region ToBinary / FromBinary

        /// <summary>
        /// Serialize object with a binary format
        /// </summary>
        /// <param name="ToSerialize">The object to serialize</param>
        /// <remarks>A top-level created container using Serializable attribute is expected. Properties directly belonging to the container must use the NonSerializedAttribute for any exclusions.</remarks>
        /// <returns>A byte[] buffer containing the serialized object</returns>
        public static byte[] ToBinary(object ToSerialize)
        {
            using (var stream = new MemoryStream())
            {
                var Handler = new BinaryFormatter();
                Handler.Serialize(stream, ToSerialize);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Deserialize a buffer containing a serialized object using the binary format
        /// </summary>
        /// <typeparam name="TSerialized">The object type to be reconstructed from the provided buffer</typeparam>
        /// <param name="ToDeserialize">A byte[] buffer containing the serialized object. This may typically result from a call to ToBinary</param>
        /// <returns>Reconstructed object</returns>
        public static TSerialized FromBinary<TSerialized>(byte[] ToDeserialize)
        {
            using (var input = new MemoryStream())
                using (var serialized = new MemoryStream(ToDeserialize))
                {
                    var Handler = new BinaryFormatter();
                    var Deserialized = Handler.Deserialize(serialized);
                    return (TSerialized)Deserialized;
                }
        }

        #endregion
        #region ToXML

        /// <summary>
        /// Serialize and return a byte array for an object using a generic XML serializer.
        /// </summary>
        /// <param name="ToSerialize">The object to be serialized in XML</param>
        /// <remarks>A top-level created container using DataContractAttribute is expected. It may contain properties mapped from other classes, and those properties will also be serialized as long as they also use the DataMemberAttribute to identify the serialization connections.</remarks>
        /// <returns>A byte array containing the XML serialized contents</returns>
        public static byte[] ToXMLBytes(object ToSerialize)
        {
            if (ToSerialize is IOptimizeable)
                (ToSerialize as IOptimizeable).Optimize();

            using (var ms = new MemoryStream())
            {
                var handler = new DataContractSerializer(ToSerialize.GetType());
                handler.WriteObject(ms, ToSerialize);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Serialize and return a string representation for an object using a generic XML serializer.
        /// </summary>
        /// <param name="ToSerialize">The object to be serialized in XML</param>
        /// <remarks>A top-level created container using DataContractAttribute is expected. It may contain properties mapped from other classes, and those properties will also be serialized as long as they also use the DataMemberAttribute to identify the serialization connections.</remarks>
        /// <returns>Returns a string containing the XML serialized contents</returns>
        public static string ToXML(object ToSerialize)
        {
            if (ToSerialize is IOptimizeable)
                (ToSerialize as IOptimizeable).Optimize();

            using (var ms = new MemoryStream())
            {
                using (var reader = new StreamReader(ms, Encoding.UTF8))
                {
                    var handler = new DataContractSerializer(ToSerialize.GetType());
                    handler.WriteObject(ms, ToSerialize);
                    ms.Position = 0;
                    return reader.ReadToEnd();
                }
            }
        }

        #endregion
        #region ToStream / FromStream
        /// <summary>
        /// Serialize directly to a stream using compression
        /// </summary>
        /// <param name="Serializer">Serializer object. May be precreated for a specific type: DataContractSerializer Serializer = new DataContractSerializer(typeof(TSerialized));</param>
        /// <param name="TargetStream">The target stream to be populated with the serialized object</param>
        /// <param name="ToSerialize">The object to be serialized</param>
        static void ToStream(DataContractSerializer Serializer, Stream TargetStream, object ToSerialize)
        {
            using (var compressionStream = new System.IO.Compression.GZipStream(TargetStream, System.IO.Compression.CompressionMode.Compress))
            {
                Serializer.WriteObject(compressionStream, ToSerialize);
                compressionStream.Flush();
            }
        }

        /// <summary>
        /// Deserialize directly from a stream using compression
        /// </summary>
        /// <param name="Deserializer">Deserializer object. May be precreated for a specific type: DataContractSerializer Serializer = new DataContractSerializer(typeof(TSerialized));</param>
        /// <param name="SourceStream">The source stream to be populated with the serialized object</param>
        static object FromStream(DataContractSerializer Deserializer, Stream SourceStream)
        {
            using (var deCompressionStream = new System.IO.Compression.GZipStream(SourceStream, System.IO.Compression.CompressionMode.Decompress))
                return Deserializer.ReadObject(deCompressionStream);
        }

        /// <summary>
        /// Serialize directly to a stream using compression and optional encryption
        /// </summary>
        /// <param name="TargetStream">The target stream to be populated with the serialized object</param>
        /// <param name="ToSerialize">The object to be serialized</param>
        public static void ToStream<TSerialized>(Stream TargetStream, TSerialized ToSerialize, byte[] EncryptionKey = null)
        {
            if (ToSerialize is IOptimizeable)
                (ToSerialize as IOptimizeable).Optimize();

            var serializer = new DataContractSerializer(typeof(TSerialized));
            if (EncryptionKey == null)
                ToStream(serializer, TargetStream, ToSerialize);
            else
            {
                var encryptionProvider = new AesManaged
                {
                    Key = EncryptionKey,
                    IV = EncryptionKey,
                    Padding = PaddingMode.Zeros,
                };
                // Add encryption stream
                using (var encryptionStream = new CryptoStream(TargetStream, encryptionProvider.CreateEncryptor(), CryptoStreamMode.Write))
                    // Serialize through compression
                    ToStream(serializer, encryptionStream, ToSerialize);
            }
        }

        /// <summary>
        /// Serialize an object to an unencrypted file
        /// </summary>
        /// <param name="Filename">Target file name</param>
        /// <param name="ToSerialize">Object to serialize in the file</param>
        public static void ToUnEncryptedFile<TSerialized>(string Filename, TSerialized ToSerialize)
        {
            lock (LockRegistry.Name(Filename))
                using (var fs = new FileStream(Filename, FileMode.Create))
                    ToStream(fs, ToSerialize);
        }

        public static TSerialized FromUnEncryptedFile<TSerialized>(string Filename)
        {
            if (!File.Exists(Filename))
                throw new ArgumentException(string.Format("'{0}' not found", Filename));
            lock (LockRegistry.Name(Filename))
                using (var fs = new FileStream(Filename, FileMode.Open, FileAccess.Read))
                    return FromStream<TSerialized>(fs);
        }
        #endregion
        #region ToFile / FromFile
        /// <summary>
        /// Serialize an object to an encrypted file
        /// </summary>
        /// <param name="Filename">Target file name</param>
        /// <param name="ToSerialize">Object to serialize in the file</param>
        /// <param name="PassPhrase">A User defined phrase as password for encryption</param>
        public static void ToFile<TSerialized>(string Filename, TSerialized ToSerialize, string PassPhrase = null)
        {
            lock (LockRegistry.Name(Filename))
                using (var fs = new FileStream(Filename, FileMode.Create))
                    ToStream(fs, ToSerialize, (PassPhrase == null ? DefaultEncryptionKey.ToByteArray() : GuidFactory.FromString(typeof(Serialization), PassPhrase).ToByteArray()));
        }

        #endregion
        #region FromXML

        /// <summary>
        /// Deserialize a string containing an object serialized using the DataContractSerializer
        /// </summary>
        /// <typeparam name="TSerialized">The object type to be reconstructed from the provided string</typeparam>
        /// <param name="ToDeserialize">A string buffer containing the serialized object as XML. This may typically result from a call to ToXML</param>
        /// <remarks>A top-level created container using DataContractAttribute is expected. It may contain properties mapped from other classes, and those properties will also be serialized as long as they also use the DataMemberAttribute to identify the serialization connections.</remarks>
        /// <returns>Reconstructed object</returns>
        public static TSerialized FromXML<TSerialized>(string ToDeserialize)
        {
            return FromXML<TSerialized>(Encoding.UTF8.GetBytes(ToDeserialize));
        }

        /// <summary>
        /// Deserialize a byte[] buffer containing an object serialized using the DataContractSerializer
        /// </summary>
        /// <typeparam name="TSerialized">The object type to be reconstructed from the provided byte[] buffer</typeparam>
        /// <param name="ToDeserialize">A byte[] buffer containing the serialized object as XML. This may typically result from a call to ToXML</param>
        /// <remarks>A top-level created container using DataContractAttribute is expected. It may contain properties mapped from other classes, and those properties will also be serialized as long as they also use the DataMemberAttribute to identify the serialization connections.</remarks>
        /// <returns>Reconstructed object</returns>
        public static TSerialized FromXML<TSerialized>(byte[] ToDeserialize)
        {
            using (var inputStream = new MemoryStream(ToDeserialize))
            {
                var handler = new DataContractSerializer(typeof(TSerialized));
                var deserialized = handler.ReadObject(inputStream);
                return (TSerialized)deserialized;
            }
        }

        /// <summary>
        /// Try and deserialize a string containing an object serialized using the DataContractSerializer
        /// </summary>
        /// <typeparam name="TSerialized">The object type to be reconstructed from the provided string</typeparam>
        /// <param name="ToDeserialize">A string buffer containing the serialized object as XML. This may typically result from a call to ToXML</param>
        /// <param name="Deserialized">Output target</param>
        /// <remarks>A top-level created container using DataContractAttribute is expected. It may contain properties mapped from other classes, and those properties will also be serialized as long as they also use the DataMemberAttribute to identify the serialization connections.</remarks>
        /// <returns>Reconstructed object or default/null if exception is swallowed</returns>
        public static bool TryFromXML<TSerialized>(string ToDeserialize, out TSerialized Deserialized)
        {
            try
            {
                Deserialized = FromXML<TSerialized>(ToDeserialize);
                return true;
            }
            catch
            {
                Deserialized = default(TSerialized);
            }
            return false;
        }
        #endregion
        #region FromStream
        /// <summary>
        /// Deserialize directly from a stream using compression and optional encryption
        /// </summary>
        /// <param name="SourceStream">The source stream to be deserialized into a new object</param>
        /// <param name="DecryptionKey">If provided, will use encryption</param>
        /// <remarks>It is the caller's responsibility to use a compatible type and TSerialized decryption key to restore functionality.</remarks>
        public static TSerialized FromStream<TSerialized>(Stream SourceStream, byte[] DecryptionKey = null)
        {
            var serializer = new DataContractSerializer(typeof(TSerialized));
            if (DecryptionKey == null)
                return (TSerialized)FromStream(serializer, SourceStream);
            else
            {
                var decryptionProvider = new AesManaged
                {
                    Key = DecryptionKey,
                    IV = DecryptionKey,
                    Padding = PaddingMode.Zeros,
                };
                // Add encryption stream
                using (var encryptionStream = new CryptoStream(SourceStream, decryptionProvider.CreateDecryptor(), CryptoStreamMode.Read))
                    // Serialize through compression
                    return (TSerialized)FromStream(serializer, encryptionStream);
            }
        }

        /// <summary>
        /// Deserialize an object from an encrypted file
        /// </summary>
        /// <param name="Filename">Source file name</param>
        /// <param name="PassPhrase">A password used for encryption</param>
        public static TSerialized FromFile<TSerialized>(string Filename, string PassPhrase = null)
        {
            if (!File.Exists(Filename))
                throw new ArgumentException(string.Format("'{0}' not found", Filename));
            lock (LockRegistry.Name(Filename))
                using (var fs = new FileStream(Filename, FileMode.Open, FileAccess.Read))
                    return FromStream<TSerialized>(fs, (PassPhrase == null ? DefaultEncryptionKey.ToByteArray() : GuidFactory.FromString(typeof(Serialization), PassPhrase).ToByteArray()));
        }

        /// <summary>
        /// Deserialize an object from memory using an optional passphrase
        /// </summary>
        public static TSerialized FromMemory<TSerialized>(byte[] Source, string PassPhrase = null)
        {
            Validations.NotNull(Source, "Source");
            using (var ms = new MemoryStream(Source))
                return FromStream<TSerialized>(ms, (PassPhrase == null ? DefaultEncryptionKey.ToByteArray() : GuidFactory.FromString(typeof(Serialization), PassPhrase).ToByteArray()));
        }
        #endregion

        #region ToByteArray / FromByteArray

        /// <summary>
        /// Convert an object to a compressed (deflate) buffer on top of the XML serialized form
        /// </summary>
        /// <typeparam name="TSerialized">The type of object to deflate</typeparam>
        /// <param name="ToSerialize">Object to serialize in the buffer</param>
        /// <returns>A byte array buffer representing the deflated object</returns>
        public static byte[] ToByteArray<TSerialized>(TSerialized ToSerialize)
        {
            return Compression.Deflate(ToXML(ToSerialize));
        }

        /// <summary>
        /// Convert a buffer serialized with ToByteArray and convert it back to an object
        /// </summary>
        /// <typeparam name="TSerialized">The type of object to inflate from the provided buffer</typeparam>
        /// <param name="ToDeserialize">The buffer as generated with ToByteArray</param>
        /// <returns>The object</returns>
        public static TSerialized FromByteArray<TSerialized>(byte[] ToDeserialize)
        {
            try
            {
                var Buffer = Compression.InflateIntoString(ToDeserialize);
                return FromXML<TSerialized>(Buffer);
            }
            catch
            {
                using (var ms = new MemoryStream(ToDeserialize))
                    return FromStream<TSerialized>(ms);
            }
        }
        #endregion
        #region Base64 Conversions

        /// <summary>
        /// Convert an object to a base64 string representation
        /// </summary>
        /// <typeparam name="TSerialized">The type of object to serialize</typeparam>
        /// <param name="toSerialize">The object to serialize</param>
        /// <returns>A base64 string buffer containing the serialized object</returns>
        public static string ToBase64String<TSerialized>(TSerialized toSerialize)
        {
            var buffer = ToByteArray(toSerialize);
            return Base64.Encode(buffer);
        }

        /// <summary>
        /// Convert a string buffer containing a base64 encoded binary object to the object instance
        /// </summary>
        /// <typeparam name="TSerialized">Object type of object embedded in buffer</typeparam>
        /// <param name="base64String">A base64 encoded string buffer created with ToBase64 of type TSerialized</param>
        /// <returns>Instance of initialized TSerialized</returns>
        public static TSerialized FromBase64String<TSerialized>(string base64String)
        {
            var buffer = Base64.Decode(base64String);
            return Serialization.FromByteArray<TSerialized>(buffer);
        }

        #endregion
        #region JSON

        /// <summary>
        /// Serialize a container to JSON text
        /// </summary>
        /// <param name="toSerialize">Container to serialize</param>
        /// <returns>JSON text</returns>
        public static string ToJSON(object toSerialize)
        {
            var serializer = new JavaScriptSerializer();
            return serializer.Serialize(toSerialize);
        }

        /// <summary>
        /// Serialize a JSON text and create a new container based on the original
        /// </summary>
        /// <typeparam name="TSerialized">The container type original</typeparam>
        /// <param name="json">The serialized representation</param>
        /// <returns>New container</returns>
        public static TSerialized FromJSON<TSerialized>(string json)
        {
            var serializer = new JavaScriptSerializer();
            return serializer.Deserialize<TSerialized>(json);
        }

        /// <summary>
        /// Contract based serialization to JSON using DataContract attributes
        /// </summary>
        /// <param name="toSerialize">The container to serialize</param>
        /// <returns>JSON text representation</returns>
        public static string ToJsonByContract(object toSerialize)
        {
            string JSONText;
            using (var memoryStream = new MemoryStream())
            {
                var serializer = new DataContractJsonSerializer(toSerialize.GetType());
                serializer.WriteObject(memoryStream, toSerialize);
                memoryStream.Position = 0;
                using (var sr = new StreamReader(memoryStream))
                {
                    JSONText = sr.ReadToEnd();
                }
            }
            return JSONText;
        }

        /// <summary>
        /// Serialize and return the differential between two containers as parameters
        /// </summary>
        /// <param name="Baseline">Baseline container to compare the derivative with</param>
        /// <param name="ComparedWith">The derivative to compare the baseline with</param>
        /// <returns>Parameters modified in the derivative</returns>
        public static IParameters Differential(this object Baseline, object ComparedWith)
        {
            var fromJSON = ToJSON(Baseline);
            var toJSON = ToJSON(ComparedWith);
            var old = new JavaScriptSerializer().Deserialize<Dictionary<String, object>>(fromJSON);
            var @new = new JavaScriptSerializer().Deserialize<Dictionary<String, object>>(toJSON);
            var result = new ParameterList();
            foreach (var pair in old)
                if (!@new.ContainsKey(pair.Key))
                    result.AddAsParameter(pair.Key, string.Empty);
                else
                {
                    var equiv = @new[pair.Key];
                    if (equiv is IDictionary<string, object>)
                        result.Merge(Differential(pair.Value, equiv), pair.Key + ".");
                    else if ((equiv == null ? null : equiv.ToString()) != (pair.Value == null ? null : pair.Value.ToString()))
                    {
                        var replace = new ParameterList();
                        replace.AddAsParameter("Old", pair.Value);
                        replace.AddAsParameter("New", equiv);
                        result.AddAsParameter(pair.Key, replace);
                    }
                }
            return result.Count == 0 ? null : result;
        }

        /// <summary>
        /// Contract based serialization from JSON using DataContract attributes
        /// </summary>
        /// <typeparam name="TSerialized">The container type to instantiate and initialize with JSON contents</typeparam>
        /// <param name="json">JSON formatted text to populate new container with</param>
        /// <returns>New container instance</returns>
        public static TSerialized FromJsonByContract<TSerialized>(string json)
        {
            TSerialized toReturn;
            using (MemoryStream memoryStream = new MemoryStream(Encoding.Unicode.GetBytes(json)))
            {
                var serializer = new DataContractJsonSerializer(typeof(TSerialized));
                toReturn = (TSerialized)serializer.ReadObject(memoryStream);
            }
            return toReturn;
        }

        #endregion
        #region Loop Checker
        /// <summary>
        /// Store a contract to a serialized version and compare with get/set values
        /// </summary>
        /// <typeparam name="TSerialized">Container type - must be a class</typeparam>
        /// <param name="ToCheck">Container to check</param>
        public static bool CheckSerializationLoop<TSerialized>(TSerialized ToCheck) where TSerialized : class
        {
            var Buffer1 = ToXMLBytes(ToCheck);
            var Clone = FromXML<TSerialized>(Buffer1);
            if (Clone == null)
                return false;
            var Buffer2 = ToXMLBytes(Clone);
            return Buffer1.SequenceEqual(Buffer2);
        }
        #endregion

        #region IParameters to/from INI

        /// <summary>
        /// Serialize an IParameters container to INI format
        /// </summary>
        /// <param name="Filename">Name of output file</param>
        /// <param name="ToSerialize">Parameters container to serialize with definition as parameter name from INI export</param>
        /// <param name="AppendToExisting">Append to existing INI file, where new definitions are added to the end of the file if not present</param>
        /// <remarks>This is a comfortability class to wrap around Windows.IniFile, removing the need to include the Windows folder for non Win32 builds</remarks>
        public static void ToINIFile<TSerialized>(string Filename, TSerialized ToSerialize, bool AppendToExisting=false) where TSerialized : IParameters
        {
            var ini = new Valvabex.Generics.Windows.IniFile(Filename, true);
            ini.Write(ToSerialize, AppendToExisting);
        }

        /// <summary>
        /// De-Serialize from an INI file to populate an IParameters container with associated values
        /// </summary>
        /// <param name="Filename">Name of input file</param>
        /// <param name="Container">The container to populate with definition as parameter name from INI buffer</param>
        /// <remarks>This is a comfortability class to wrap around Windows.IniFile, removing the need to include the Windows folder for non Win32 builds</remarks>
        public static void FromINIFile<TSerialized>(string Filename, ref TSerialized Container) where TSerialized : IParameters
        {
            var ini = new Valvabex.Generics.Windows.IniFile(Filename, true);
            ini.Read(Container);
        }
        #endregion
    }
}
