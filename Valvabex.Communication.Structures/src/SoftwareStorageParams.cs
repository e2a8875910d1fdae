/*
 * Holds the single member SoftwareStorage, which has value 0.
 */
namespace Valvabex.Communication.Structures
{
    public enum SoftwareStorageParams
    {
        SoftwareStorage
    }
}
