/*
 * Tests cover navigation history, property validation rules and decimal-place counting. Screen
 * counts its activations and Controller exposes the protected NavigateTo, so both can be driven
 * directly. The culture test changes the thread culture and restores it in a finally block, so
 * later tests run under the original culture.
 */
using System.Globalization;
using System.Threading;
using Valvabex.UI.Common;
using Valvabex.UI.ViewModels;
using Xunit;

namespace UI.Tests
{
    public class ViewModelTests
    {
        /// <summary>
        /// Counts OnActivated calls so a test can see that returning to a screen activates it
        /// again.
        /// </summary>
        class Screen : ItemViewModel
        {
            public int Activations;
            protected override void OnActivated() { Activations++; }
        }

        class Controller : NavigationController
        {
            public Controller(MainViewModel main) : base(main) { }
            /// <summary>
            /// Goes through NavigateTo(view model), which adds to the same history that
            /// CanNavigateTo reads.
            /// </summary>
            public void Show(ViewModelBase viewModel) { NavigateTo(viewModel); }
        }

        /// <summary>
        /// NavigateTo(NavigationCommandParameter) also holds the Exit case, which closes
        /// Application.Current.MainWindow; Mono cannot compile that method without WPF, so the
        /// history is checked through NavigateTo(view model) and CanNavigateTo.
        /// </summary>
        [Fact]
        public void HistoryGrowsForwardAndGoingHomeClearsIt()
        {
            var main = new MainViewModel();
            var home = new Screen();
            var first = new Screen();
            var second = new Screen();
            var controller = new Controller(main) { HomeViewModel = home };
            var back = new NavigationCommandParameter(NavigationType.Back);
            controller.Show(home);
            // With only the home screen shown, there is no earlier step to go back to.
            Assert.False(controller.CanNavigateTo(back));
            controller.Show(first);
            controller.Show(second);
            // Showing home, first and second gives two steps.
            Assert.Equal(2, controller.NavigationStepsCount);
            Assert.True(controller.CanNavigateTo(back));
            Assert.True(second.IsActive);
            Assert.False(first.IsActive);
            Assert.Same(main, second.MainViewModel);

            // Going back to home clears the history, so Home is no longer offered. Home's second
            // activation brings Activations to 2.
            controller.Show(home);
            Assert.Same(home, main.CurrentViewModel);
            Assert.Equal(2, home.Activations);
            Assert.False(controller.CanNavigateTo(new NavigationCommandParameter(NavigationType.Home)));
        }

        [Fact]
        public void ValidationReportsEmptyRangeAndPrecisionErrors()
        {
            // The assertions bear out a range of 1.0 to 10.0 with one decimal place. 10.5 is out
            // of range, and 2.25 is in range but has two decimals.
            var rule = new PropertyValidationMetadata<double>("Volume", "Volume", 1.0, 10.0, 5.0, 1);
            Assert.Equal(ValidationErrorType.EmptyValue, rule.Validate(null));
            Assert.Equal(ValidationErrorType.OutOfRange, rule.Validate(10.5));
            Assert.Equal(ValidationErrorType.InvalidPrecision, rule.Validate(2.25));
            Assert.Equal(ValidationErrorType.None, rule.Validate(2.5));
        }

        [Fact]
        public void PrecisionCountsDigitsAfterTheGivenCulturesSeparator()
        {
            // The thread culture is saved here so the finally block can put it back even if an
            // assertion fails.
            var current = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                // The culture passed in decides the separator, not the thread culture. In de-DE,
                // 2.25 prints as "2,25", which has two digits after the comma.
                Assert.Equal(2, 2.25.GetLengthAfterDecimalPoint(new CultureInfo("de-DE")));
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(2, 2.25.GetLengthAfterDecimalPoint(CultureInfo.InvariantCulture));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = current;
            }
        }

        [Fact]
        public void NullPassesDomainAndPatternRulesThatAllowIt()
        {
            // The final true lets null pass both rules. The value 3 is outside the domain {1, 2},
            // so it is reported as OutOfRange.
            var domain = new DomainPropertyValidationMetadata<int>("Count", "Count", 1, new[] { 1, 2 }, true);
            var pattern = new RegexPropertyValidationMetadata<string>("Name", "Name", "A", "^[A-Z]+$", true);
            Assert.Equal(ValidationErrorType.None, domain.Validate(null));
            Assert.Equal(ValidationErrorType.None, pattern.Validate(null));
            Assert.Equal(ValidationErrorType.OutOfRange, domain.Validate(3));
        }
    }
}
