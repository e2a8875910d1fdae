namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Stores the session timeout (seconds) in the communication parameters of the storage.
    /// </summary>
    public class SetSessionTimeout : SetNonVolatileStorageData
    {
        public SetSessionTimeout(int Seconds)
            : base(new NonVolatileStorageID(Section.CommunicationParameters, (int)CommunicationParameters.SessionTimeout), Seconds)
        {
        }
    }
}
