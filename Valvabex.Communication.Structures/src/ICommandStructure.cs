namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Marks the structures a channel can send as a command or a query (OPMODE, RES, EXCP, session
    /// records).
    /// </summary>
    public interface ICommandStructure
    {
    }
}
