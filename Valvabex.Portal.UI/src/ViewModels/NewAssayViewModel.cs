/*
 * Collects a new assay's name, analyte, units and space-separated target names from a dialog and
 * turns them into an Assay.
 */
using Valvabex.Portal.Model;
using Valvabex.UI.ViewModels;
using Valvabex.UI.ViewModels.Dialogs;

namespace Valvabex.Portal.UI.ViewModels
{
    public class NewAssayViewModel : ViewModelBase
    {
        public string Name { get; set; }

        public string Analyte { get; set; }

        public string Targets { get; set; }

        public string Units { get; set; }

        public Assay CreateAssay()
        {
            if( Targets == null )
            {
                throw new System.InvalidOperationException("Invalid target string");
            }

            // Split keeps empty entries, so "A B" gives two targets but "A  B" gives three, the
            // middle one empty.
            var targets = Targets.Split(' ');
            return new Assay(Name, Analyte, Units, targets );
        }
    }
}
