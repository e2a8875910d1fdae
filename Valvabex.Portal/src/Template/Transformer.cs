/*
 * Compiles each template transform's C# script into a string-to-string function through Roslyn
 * scripting, stores it by ID, and runs it by ID. Compile must run before Execute, because until
 * then every ID is reported as invalid.
 */
namespace Valvabex.Portal.Template
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.CodeAnalysis.CSharp.Scripting;

    public class Transformer
    {
        private readonly Dictionary<string, Func<string, string>> m_transfromTable = new Dictionary<string, Func<string, string>>();

        public Transformer(IEnumerable<Transform> transforms)
        {
            // A null argument becomes an empty list, so Compile then does nothing.
            Transforms = transforms ?? new List<Transform>();
        }

        public IEnumerable<Transform> Transforms { get; }

        public void Compile()
        {
            foreach (var transform in Transforms)
            {
                try
                {
                    // The script must evaluate to a Func<string,string>, for example s =>
                    // s.Trim(). The call blocks on Result, which raises compile errors as
                    // AggregateException.
                    Task<Func<string, string>> task = Task.Run(async () => await CSharpScript.EvaluateAsync<Func<string, string>>(transform.Code));
                    // Dictionary.Add throws ArgumentException for a repeated ID, including a
                    // second Compile call, and that exception is not converted to
                    // TemplateException.
                    m_transfromTable.Add(transform.ID, task.Result);
                }
                catch (AggregateException ex)
                {
                    throw new TemplateException(string.Format("Cannot compile transform: {0} {1}", transform.ID, Validations.GetInnerMostException(ex).Message));
                }
            }
        }

        public string Execute(string id, string input)
        {
            if (!m_transfromTable.ContainsKey(id))
            {
                throw new TemplateException(string.Format("Invalid transform ID: {0}", id));
            }

            try
            {
                // Any exception from the script is rethrown as TemplateException carrying the ID
                // and input.
                return m_transfromTable[id](input);
            }
            catch (Exception ex)
            {
                throw new TemplateException(string.Format("Failed to execute transform: {0} value: {1} error: {2}", id, input, ex.Message));
            }
        }
    }
}
