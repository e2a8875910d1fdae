namespace Valvabex.UI.ViewModels
{
    /// <summary>
    /// A generic class that represents parameter that is passed when the navigation between the screens is taking place.
    /// </summary>
    /// <typeparam name="T">The type of key used with main navigation command.</typeparam>
    public class NavigationParameterBase<T> : NavigationCommandParameter
    {
        /// <summary>
        /// Initializes a new instance of <b>NavigationParameterBase</b> class.
        /// </summary>
        public NavigationParameterBase()
            : base(NavigationType.Next)
        { }
        /// <summary>
        /// Initializes a new instance of <b>NavigationParameterBase</b> class.
        /// </summary>
        /// <param name="navigationType">The flag indicating the way navigation is done.</param>
        public NavigationParameterBase(NavigationType navigationType)
            : base(navigationType)
        { }
        /// <summary>
        /// Initializes a new instance of <b>NavigationParameterBase</b> class.
        /// </summary>
        /// <param name="navigationKey">The property to evaluate when the navigation is done.</param>
        /// <param name="navigationType">The flag indicating the way navigation is done.</param>
        public NavigationParameterBase(T navigationKey, NavigationType navigationType = NavigationType.Next)
            : base(navigationType)
        {
            // The other constructors leave NavigationKey at default(T).
            NavigationKey = navigationKey;
        }

        /// <summary>
        /// Gets or sets the property to evaluate when the navigation is done. Typically this value is used in wizards, indicating
        /// whether to move to next wizard item or to main home item which value is specified in this parameter.
        /// </summary>
        public T NavigationKey
        {
            // Wizards read this key to choose between the next item and the home item the
            // parameter names.
            get;
            set;
        }
    }
}
