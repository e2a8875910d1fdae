namespace Valvabex.Generics
{
    /// <summary>Interface to an object that can serialize xml locally</summary>
	public interface ICustomSerializable
	{
        /// <summary>Read custom XML</summary>
        /// <param name="text">Text to deserialize</param>
		void ReadXML (string text);
	}
}
