namespace Valvabex.UI.ViewModels
{
    /// <summary>
    /// Command parameter of a navigation: says which way to go.
    /// </summary>
    public class NavigationCommandParameter
    {
        public NavigationCommandParameter(NavigationType navigationType)
        {
            NavigationType = navigationType;
        }

        public NavigationType NavigationType { get; set; }
    }
}
