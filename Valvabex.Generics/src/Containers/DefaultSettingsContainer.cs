/*
 * ParameterList exposed as an IApplicationSettingsContainer and adding no members; the settings
 * providers build this type.
 */
using Valvabex.Generics.Interfaces;
namespace Valvabex.Generics.Containers
{
    public class DefaultSettingsContainer : ParameterList, IApplicationSettingsContainer
    {
    }
}
