/*
 * Help view model whose topics get their documents through a caller-supplied provider instead of
 * pack URIs.
 */
namespace Valvabex.UI.ViewModels
{
    using System;
    using System.Xml;

    public class ResHelpViewModel : HelpViewModel
    {
        readonly Func<string, string> _documentProvider;

        public ResHelpViewModel(XmlDocument document, Func <string, string> docuementProvider) 
        {
            // Must be set before ReadHelpTopics runs, because that calls the override below, which
            // uses the provider.
            this._documentProvider = docuementProvider;
            ReadHelpTopics(document);
        }

        protected override HelpTopic ReadHelpTopic(XmlNodeReader reader)  
        {
            string title = reader.GetAttribute("Title");
            string path = reader.GetAttribute("Path");
            string contextType = reader.GetAttribute("ContextType");

            // Path is passed to the provider unchanged as the resource name.
            return new HelpTopic(title, path, _documentProvider, contextType);
        }
    }
}
