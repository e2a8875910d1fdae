/*
 * Every template has a Name, and column-based import templates add a Columns list.
 */
namespace Valvabex.Portal.Template
{
    using System.Collections.Generic;

    public interface ITemplate
    {
        string Name { get; set; }
    }

    public interface ITemplateColumns : ITemplate
    {
        List<Column> Columns { get; set; }
    }
}
