/*
 * Holds a fixed list of analysis choices and tracks which one is selected, raising
 * CurrentAnalysisChanged when the selection moves to a different item. The parameterless
 * constructor fills the list with two entries and selects the first. The constructor that takes a
 * plate runs it first and then stores the plate.
 */
namespace Valvabex.UI.Analysis;

using System;
using System.Collections.Generic;

public class AnalysisItem
{
    public string Name { get; set; }

    public string DisplayName { get; set; }
    
    public object AnalysisID { get; set; }
}

public class AnalysisHelper
{
    public AnalysisHelper(AnalysisPlate analysisPlate)
        : this()
    {
        AnalysisPlate = analysisPlate;
    }

    public AnalysisHelper()
    {
        AnalysisList = new List<AnalysisItem>();
        AnalysisList.Add(new AnalysisItem { Name = "Measurement", DisplayName = "Measurement",
            AnalysisID = "Measurement" });
        AnalysisList.Add(new AnalysisItem { Name = "LinearFit", DisplayName = "Linear Fit",
            AnalysisID = "Linear" });
        // This assignment goes through the setter, but no handler can be attached yet during
        // construction, so nothing is notified.
        CurrentAnalysis = AnalysisList[0];
    }

    public List<AnalysisItem> AnalysisList { get; protected set; }
    public AnalysisPlate AnalysisPlate { get; set; }

    AnalysisItem _currentAnalysis;
    public AnalysisItem CurrentAnalysis
    {
        get
        {
            return _currentAnalysis;
        }
        set
        {
            // The comparison is by reference, so assigning the same item again raises no event.
            if (_currentAnalysis != value)
            {
                _currentAnalysis = value;
                OnCurentAnalysisChanged();
            }
        }
    }
    protected virtual void OnCurentAnalysisChanged()
    {
        if (CurrentAnalysisChanged != null)
        {
            CurrentAnalysisChanged(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// This is a field rather than an event, so assigning it with = replaces any handlers already
    /// attached.
    /// </summary>
    public EventHandler CurrentAnalysisChanged;
}
