/*
 * Dictionary of scripts keyed by the alias under which they are run as dependencies.
 */
using System.Collections.Generic;

namespace Valvabex.Scripting
{
    public class ScriptCollectionByName : Dictionary<string, IScript>
    {
    }
}
