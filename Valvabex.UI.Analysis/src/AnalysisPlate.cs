/*
 * Turns a well plate into an annotation editor, where wells are marked as unknowns, standards,
 * blanks or controls and given colours. In painting mode (IsSelectMode false), a tool sets
 * SelectedData as a template. Each change of well selection wipes the selected wells, loads the
 * template into them and clears the selection. In select mode, SelectedData instead shows the
 * values common to all selected wells, and edits to it are copied back into those wells. Copy,
 * paste, cut, clear, annotation and exclusion handlers act on the user selection, and
 * AnalysisParameters reads annotations back out of the wells.
 */
namespace Valvabex.UI.Analysis;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Valvabex.UI.Common;
using Valvabex.UI.Common.Extensions;
using Valvabex.UI.ViewModels;

public class AnalysisPlate : Plate<UnifiedWellData>
{
    /// <summary>
    /// When PaintingToolID equals this value, the painting template is cleared instead of being
    /// given an annotation key.
    /// </summary>
    private const string ClearToolID = "CLEAR";

    public AnalysisPlate(int rowsCount, int columnsCount)
        : base(rowsCount, columnsCount)
    {
        SelectionMode = PlateSelectionMode.FlexibleSelection;
        CanUserPan = false;
        CanUserSelectWells = true;
        CanUserZoom = false;
        var defaultColors = new List<string>();
        defaultColors.Add("Black");
        defaultColors.Add("White");
        defaultColors.Add("Red");
        defaultColors.Add("Green");
        defaultColors.Add("Blue");
        defaultColors.Add("Brown");
        defaultColors.Add("Yellow");
        defaultColors.Add("Transparent");
        defaultColors.Add("#FF3C3C3C");
        defaultColors.Add("#FFECECEC");
        defaultColors.Add("#FFC2D69B");
        defaultColors.Add("#FF3B6E85");
        defaultColors.Add("#FFF2AB1E");
        defaultColors.Add("#FFAD6E12");
        defaultColors.Add("#FF85754E");
        defaultColors.Add("#FFAD5629");
        defaultColors.Add("#FF827B00");
        defaultColors.Add("#FFDCE6F2");
        defaultColors.Add("#FFF9FEDA");
        defaultColors.Add("#FFAABBCC");
        defaultColors.Add("#FFAACCBB");
        defaultColors.Add("#FFBBAACC");
        defaultColors.Add("#FFCCAABB");
        defaultColors.Add("#FFCCBBAA");
        // This is the palette offered for well colours. Entries 9, 10 and 12 are used below as the
        // default backgrounds for BLK, UNK and STD.
        this.Colors = defaultColors;
        // Setting the tool runs OnPaintingToolChanged. Because IsSelectMode starts false, this
        // clears SelectedData through ExecuteClearAnnotation, and the next line resets it again.
        this.PaintingToolID = AnalysisPlate.ClearToolID;
        ClearWell(SelectedData);
        // SetWell removes all five of these keys before adding its own key. Painting one role onto
        // a well therefore replaces any other role it had.
        this.ExclusiveKeys = new List<string>(new[]
        {
            "STD",
            "BLK",
            "UNK",
            "POS",
            "NEG"
        });
        // Only BLK, STD and UNK get a default background. DefaultForegrounds starts empty, so
        // painting leaves the foreground alone until entries are added.
        DefaultBackgrounds = new Dictionary<string, string>();
        DefaultBackgrounds.Add("BLK", defaultColors[9]);
        DefaultBackgrounds.Add("STD", defaultColors[12]);
        DefaultBackgrounds.Add("UNK", defaultColors[10]);
        DefaultForegrounds = new Dictionary<string, string>();
    }

    public AnalysisPlate(RectangularDimensions rectangularDimensions)
        : this(rectangularDimensions.RowsCount, rectangularDimensions.ColumnsCount)
    {
    }

    /// <summary>
    /// First refreshes SelectedData when in select mode. Then, in flexible painting mode, the newly
    /// selected wells are wiped and loaded with the template, and the selection is cleared so each
    /// stroke paints once. The flag is held during Clear so that, if clearing raises this handler
    /// again, it neither repaints nor rebuilds SelectedData.
    /// </summary>
    protected override void OnWellSelectionChanged()
    {
        base.OnWellSelectionChanged();
        DisplaySelectedData();
        // With a fixed selection, a selection change never paints wells.
        if (SelectionMode == PlateSelectionMode.FixedSelection)
            return;
        if (!IsSelectMode && !IsSelectedDataChanging)
        {
            ApplySelectedDataToSelectedWells(true);

            IsSelectedDataChanging = true;

            UserSelection.Clear();

            IsSelectedDataChanging = false;
        }
    }


    protected override void OnWellItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        base.OnWellItemPropertyChanged(sender, e);
        DisplaySelectedData();
    }

    private string _paintingToolID;
    public string PaintingToolID
    {
        get
        {
            return _paintingToolID;
        }
        set
        {
            if (_paintingToolID != value)
            {
                _paintingToolID = value;
                // The handler reads PaintingToolID itself, so the argument it receives is not
                // used.
                OnPaintingToolChanged(value);
                OnPropertyChanged("PaintingToolID");
            }
        }
    }

    /// <summary>
    /// Choosing a tool applies it at once. CLEAR clears; any other ID is used as an annotation key
    /// through ExecuteAddAnnotation. In painting mode that key goes on the SelectedData template,
    /// and in select mode it goes on every selected well.
    /// </summary>
    protected virtual void OnPaintingToolChanged(string oldValue)
    {
        if (PaintingToolID == ClearToolID)
        {
            if (CanExecuteClearAnnotation(PaintingToolID))
                ExecuteClearAnnotation(PaintingToolID);
        }
        else
        {
            if (CanExecuteAddAnnotation(PaintingToolID))
                ExecuteAddAnnotation(PaintingToolID);
        }
    }

    /// <summary>
    /// While true, changes flowing between SelectedData and the selected wells are not echoed back.
    /// This stops one side from being rebuilt while it is being written from the other.
    /// </summary>
    protected bool IsSelectedDataChanging { get; set; }

    private UnifiedWellData _selectedData = new UnifiedWellData();
    public UnifiedWellData SelectedData
    {
        get
        {
            return _selectedData;
        }
        set
        {
            if (_selectedData != value)
            {
                // The CollectionChanged handler is moved before the field changes, so only the
                // current SelectedData's edits are followed.
                OnSelectedDataChanging(_selectedData, value);
                _selectedData = value;
                OnPropertyChanged("SelectedData");
            }
        }
    }

    private PlateSelectionMode _selectionMode;
    public PlateSelectionMode SelectionMode
    {
        get
        {
            return _selectionMode;
        }
        set
        {
            if (_selectionMode != value)
            {
                _selectionMode = value;
                OnPropertyChanged("SelectionMode");
            }
        }
    }

    private bool _canUserPan;
    public bool CanUserPan
    {
        get
        {
            return _canUserPan;
        }
        set
        {
            if (_canUserPan != value)
            {
                _canUserPan = value;
                OnPropertyChanged("CanUserPan");
            }
        }
    }

    private bool _canUserZoom;
    public bool CanUserZoom
    {
        get
        {
            return _canUserZoom;
        }
        set
        {
            if (_canUserZoom != value)
            {
                _canUserZoom = value;
                OnPropertyChanged("CanUserZoom");
            }
        }
    }

    private bool _canUserSelectWells;
    public bool CanUserSelectWells
    {
        get
        {
            return _canUserSelectWells;
        }
        set
        {
            if (_canUserSelectWells != value)
            {
                _canUserSelectWells = value;
                OnPropertyChanged("CanUserSelectWells");
            }
        }
    }

    private bool _isSelectMode;
    /// <summary>
    /// IsSelectMode means the user is in the wells selection mode, as opposed
    /// to wells painting mode.
    /// </summary>
    public bool IsSelectMode
    {
        get
        {
            return _isSelectMode;
        }
        set
        {
            if (_isSelectMode != value)
            {
                _isSelectMode = value;
                OnPropertyChanged("IsSelectMode");
                // Returning to painting mode re-applies the current tool, so the template matches
                // the tool again after select mode replaced SelectedData.
                if (IsPaintingMode)
                {
                    OnPaintingToolChanged(PaintingToolID);
                }
            }
        }
    }

    public bool IsPaintingMode { get { return !_isSelectMode; } }
    public List<string> Colors { get; set; }
    public List<string> ExclusiveKeys { get; set; }


    /// <summary>
    /// RunSelection is returned only in fixed mode. Otherwise the same empty collection instance is
    /// returned each time.
    /// </summary>
    public IEnumerable<IPosition> Selection
    {
        get
        {
            if (SelectionMode == PlateSelectionMode.FixedSelection)
                return RunSelection;
            return _emptyWells;
        }
    }

    private string _units;
    public string Units
    {
        get
        {
            return _units;
        }
        set
        {
            if (_units != value)
            {
                _units = value;
                OnPropertyChanged("Units");
            }
        }
    }

    public Dictionary<string, string> DefaultForegrounds { get; set; }
    public Dictionary<string, string> DefaultBackgrounds { get; set; }

    private WellCoordinateCollection _emptyWells = new WellCoordinateCollection();

    /// <summary>
    /// Returns true if any well has a role marker. Colours are skipped by AddAnnotations' default,
    /// so coloured wells alone do not count. ContainsAnnotation below computes the same result.
    /// </summary>
    public bool ValidateSelection()
    {
        var selection = new AnalysisParameters();
        selection.AddAnnotations(Wells);
        return selection.AnnotationsCount > 0;
    }

    /// <summary>
    /// The parameter is either a UnifiedWellCommandParameter supplying a key and a value, or any
    /// object whose ToString is the key and which is itself the value. For example, in painting
    /// mode, "STD" removes other roles from the template, sets STD, and sets the background to
    /// Colors[12].
    /// </summary>
    protected void UpdateAnnotation(object parameter)
    {
        if (this.IsPaintingMode)
        {
            var unifiedParameter = parameter as UnifiedWellCommandParameter;
            var parameterName = unifiedParameter != null ? unifiedParameter.Key : parameter.ToString();

            SetWell(SelectedData, parameter);
            if (parameterName != null && DefaultBackgrounds.ContainsKey(parameterName))
            {
                SelectedData.Background = DefaultBackgrounds[parameterName];
            }
            if (parameterName != null && DefaultForegrounds.ContainsKey(parameterName))
            {
                SelectedData.Foreground = DefaultForegrounds[parameterName];
            }
        }
        else
        {
            // In select mode, the annotation goes straight onto each selected well, and no default
            // colours are applied.
            AddParameterToSelectedWells(parameter);
        }
    }

    protected void ClearAnnotation()
    {
        if (this.IsPaintingMode)
        {
            ClearWell(SelectedData);
        }
        else
        {
            ClearAllInSelectedWells();
        }
    }


    /// <summary>
    /// Example: a well holding UNK given new UnifiedWellCommandParameter("CONCENTRATION", 5) loses
    /// UNK too, because the exclusive keys are removed whatever key is being set. The key itself is
    /// also removed first, so AddItem never meets an existing entry.
    /// </summary>
    public void SetWell(UnifiedWellData well, object parameter)
    {
        var unifiedParameter = parameter as UnifiedWellCommandParameter;
        var key = unifiedParameter != null ? unifiedParameter.Key : parameter.ToString();
        var value = unifiedParameter != null ? unifiedParameter.Value : parameter;
        foreach (var item in ExclusiveKeys)
        {
            well.Remove(item);
        }
        well.Remove(key);
        well.AddItem(key, value);
    }

    public bool ContainsAnnotation()
    {
        var selection = new AnalysisParameters();
        selection.AddAnnotations(Wells);
        return selection.AnnotationsCount > 0;
    }

    /// <summary>
    /// Puts UNK on the template (in painting mode). Only if no well carries any role yet does it
    /// load the template into every listed position, which is RunSelection by default. It then
    /// resets the template. Each listed position ID must exist in Wells.
    /// </summary>
    public void SetUnknowns(IEnumerable<IPosition> selection = null)
    {
        if (selection == null)
        {
            selection = RunSelection;
        }
        UpdateAnnotation("UNK");
        if (!ContainsAnnotation())
        {
            foreach (var item in selection)
            {
                var well = this.Wells[item.PositionID];
                (well.Content as UnifiedWellData).LoadData(this.SelectedData);
            }
        }
        ClearWell(SelectedData);
    }

    /// <summary>
    /// Clears every well and sets both colour keys, the same keys AddAnnotations reads, to
    /// Transparent.
    /// </summary>
    public void RemoveAnnotation()
    {
        foreach (var well in this.WellsContent)
        {
            well.Clear();
            well["BACKCOLOR"] = well["FORECLOR"] = "Transparent";
        }
    }

    /// <summary>
    /// Colours are excluded here because AddAnnotations skips them by default. AnnotatedPositions
    /// builds a new collection on each read, so RunSelection and the returned value are separate
    /// collections with the same coordinates.
    /// </summary>
    public WellCoordinateCollection AnnotationToSelection(bool updateRunSelection = true)
    {
        var wells = new AnalysisParameters();
        wells.AddAnnotations(Wells);
        if (updateRunSelection)
        {
            this.RunSelection = wells.AnnotatedPositions;
        }
        return wells.AnnotatedPositions;
    }

    /// <summary>
    /// A null message becomes empty, and the exception's message is appended on a new line.
    /// </summary>
    private void ShowError(string message, Exception ex)
    {
        if (message == null)
            message = "";
        if (ex != null)
            message += "\n" + ex.Message;
        var caption = "Error";
        MessageBox.Show(message, caption);
    }

    /// <summary>
    /// Runs only in select mode, and not while SelectedData is being written back. The result
    /// starts as a clone of the first selected well, and any key that is missing from, or differs
    /// in, another selected well is dropped. For example, A {UNK, BACKCOLOR=Red} and B {UNK,
    /// BACKCOLOR=Blue} give {UNK}. Keys found only in later wells never appear.
    /// </summary>
    protected void DisplaySelectedData()
    {
        if (IsSelectedDataChanging)
            return;
        if (!IsSelectMode)
            return;
        if (UserSelection != null && UserSelection.Count > 0)
        {
            var commonData = UserSelectionContent.First().Clone() as UnifiedWellData;
            // Here we go through the selected wells to compare the content to be selected with the current UI.
            // The goal is to clear up all multi-selection content which is diffferent in the view.
            List<string> differentKeys = new List<string>();
            foreach (var well in UserSelectionContent)
            {
                foreach (var item in commonData)
                {
                    if (well.ContainsKey(item.Key) == false)
                    {
                        differentKeys.Add(item.Key);
                        continue;
                    }

                    var sameKeyValue = commonData[item.Key];
                    var wellValue = well[item.Key];

                    //the two values are not same, remove it.
                    if (sameKeyValue != null)
                    {
                        if (!sameKeyValue.Equals(wellValue))
                            differentKeys.Add(item.Key);
                    }
                    else
                    {
                        if (wellValue != null)
                        {
                            differentKeys.Add(item.Key);
                        }
                    }
                }
            }
            //Remove the items which are not consistent in wells selectioin.
            foreach (var item in differentKeys)
            {
                // Removal is deferred until here because commonData is being enumerated in the loop
                // above.
                commonData.Remove(item);
            }
            // A new clone is assigned, which moves the CollectionChanged subscription onto it.
            // Later edits in the view are then written back to the selected wells.
            SelectedData = commonData;
        }
    }

    private void ClearAllInSelectedWells()
    {
        foreach (var well in this.UserSelectionContent)
        {
            ClearWell(well);
        }
    }

    /// <summary>
    /// Resets a well to no keys, with a black foreground and a transparent background.
    /// </summary>
    private static void ClearWell(UnifiedWellData w)
    {
        w.ClearAll();
        w.Foreground = "Black";
        w.Background = "Transparent";
    }

    private void AddParameterToSelectedWells(object parameter)
    {
        foreach (var unifiedWell in UserSelectionContent)
        {
            var well = unifiedWell;
            SetWell(well, parameter);
        }
    }

    private void OnSelectedDataChanging(UnifiedWellData oldValue, UnifiedWellData newValue)
    {
        if (oldValue != null)
        {
            oldValue.CollectionChanged -= SelectedDataCollectionChanged;
        }

        if (newValue != null)
        {
            newValue.CollectionChanged += SelectedDataCollectionChanged;
        }
    }

    /// <summary>
    /// In select mode, every edit to SelectedData is loaded into the selected wells without
    /// clearing them first. The flag stops the wells' resulting property changes from rebuilding
    /// SelectedData through DisplaySelectedData during the write.
    /// </summary>
    private void SelectedDataCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (IsSelectMode)
        {
            IsSelectedDataChanging = true;
            ApplySelectedDataToSelectedWells(false);
            IsSelectedDataChanging = false;
        }
    }

    /// <summary>
    /// Painting passes true, so the wells are replaced by the template. Select-mode edits pass
    /// false, so they are merged into the wells.
    /// </summary>
    protected virtual void ApplySelectedDataToSelectedWells(bool clearBeforeLoad = false)
    {
        if (SelectedData != null)
        {
            foreach (var castedWell in UserSelectionWells)
            {
                var well = castedWell.Content as UnifiedWellData;
                if (clearBeforeLoad)
                {
                    well.Clear();
                }
                well.LoadData(SelectedData);
            }
        }
    }

    public virtual bool CanExecuteCopy(object parameter)
    {
        // Copy, paste, cut and clear are available only while at least one well is selected.
        return this.UserSelection != null && this.UserSelection.Count > 0;
    }

    public virtual void ExecuteCopy(object parameter)
    {
        try
        {
            // The selection is exported as text through Wells.ExportToString. A failure is shown
            // in a message box and not rethrown.
            Clipboard.SetText(Wells.ExportToString(this.UserSelection));
        }
        catch (Exception ex)
        {
            ShowError("Copy command failed", ex);
        }
    }

    public virtual bool CanExecutePaste(object parameter)
    {
        return this.UserSelection != null && this.UserSelection.Count > 0;
    }

    public virtual void ExecutePaste(object parameter)
    {
        try
        {
            var toPaste = Clipboard.GetText();
            // Clipboard text is imported into the selected wells through Wells.ImportFromString.
            Wells.ImportFromString(toPaste, this.UserSelection);
        }
        catch (Exception ex)
        {
            ShowError("Paste command failed", ex);
        }
    }

    private ActionCommand _clearCommand;
    public ICommand ClearCommand
    {
        get
        {
            if (_clearCommand == null)
            {
                // The command is created on first read and the same instance is returned
                // afterwards.
                _clearCommand = new ActionCommand(p => ExecuteClear(p), p => CanExecuteClear(p));
            }
            return _clearCommand;
        }
    }

    public virtual bool CanExecuteClear(object parameter)
    {
        return CanExecuteCopy(parameter);
    }

    public virtual void ExecuteClear(object parameter)
    {
        try
        {
            // ClearAll is called on each selected well. Unlike ClearWell, this sets no default
            // colours afterwards.
            foreach (IPositionedItem well in this.UserSelectionWells)
            {
                (well.Content as UnifiedWellData).ClearAll();
            }
        }
        catch (Exception ex)
        {
            ShowError("Clear command failed", ex);
        }
    }

    public virtual bool CanExecuteCut(object parameter)
    {
        return CanExecuteCopy(parameter);
    }

    /// <summary>
    /// The selected wells are cleared only after the copy to the clipboard has succeeded.
    /// </summary>
    public virtual void ExecuteCut(object parameter)
    {
        try
        {
            Clipboard.SetText(Wells.ExportToString(this.UserSelection));
            // ExecuteClear catches its own errors and shows its own message, so a failed clear
            // does not reach the Cut handler below.
            ExecuteClear(parameter);
        }
        catch (Exception ex)
        {
            ShowError("Cut command failed", ex);
        }
    }

    private ActionCommand _addAnnotationCommand;
    public ICommand AddAnnotationCommand
    {
        get
        {
            if (_addAnnotationCommand == null)
            {
                _addAnnotationCommand = new ActionCommand(p => ExecuteAddAnnotation(p), p => CanExecuteAddAnnotation(p));
            }
            return _addAnnotationCommand;
        }
    }

    public virtual bool CanExecuteAddAnnotation(object parameter)
    {
        // Available in painting mode, where only the template changes, or when wells are selected
        // or being selected.
        return IsPaintingMode || HasUserSelection || IsUserSelectingWells;
    }

    public virtual void ExecuteAddAnnotation(object parameter)
    {
        try
        {
            UpdateAnnotation(parameter);
        }
        catch (Exception ex)
        {
            ShowError("Command failed", ex);
        }
    }

    private ActionCommand _clearAnnotationCommand;
    public ICommand ClearAnnotationCommand
    {
        get
        {
            if (_clearAnnotationCommand == null)
            {
                _clearAnnotationCommand = new ActionCommand(p => ExecuteClearAnnotation(p), p => CanExecuteClearAnnotation(p));
            }
            return _clearAnnotationCommand;
        }
    }

    public virtual bool CanExecuteClearAnnotation(object parameter)
    {
        return this.HasUserSelection || IsUserSelectingWells || IsPaintingMode;
    }

    public virtual void ExecuteClearAnnotation(object parameter)
    {
        try
        {
            if (IsPaintingMode)
            {
                ClearAnnotation();
            }
            else
            {
                // In select mode, each selected well is cleared and loaded with an empty
                // UnifiedWellData. Unlike painting mode, no default colours are set.
                var emptyWell = new UnifiedWellData();
                foreach (var well in UserSelectionContent)
                {
                    well.Clear();
                    well.LoadData(emptyWell);
                }
            }
        }
        catch (Exception ex)
        {
            ShowError("Command failed", ex);
        }
    }

    private ActionCommand _toggleExcludeFromAnalysisCommand;
    public ICommand ToggleExcludeFromAnalysisCommand
    {
        get
        {
            if (_toggleExcludeFromAnalysisCommand == null)
            {
                _toggleExcludeFromAnalysisCommand = new ActionCommand(p => ExecuteToggleExcludeFromAnalysis(p), p => CanExecuteToggleExcludeFromAnalysis(p));
            }
            return _toggleExcludeFromAnalysisCommand;
        }
    }

    public virtual bool CanExecuteToggleExcludeFromAnalysis(object parameter)
    {
        return IsPaintingMode || HasUserSelection || IsUserSelectingWells;
    }

    public virtual void ExecuteToggleExcludeFromAnalysis(object parameter)
    {
        try
        {
            // If every selected well is excluded, the flag is removed from all of them. Otherwise
            // it is added to each well that lacks it, so a mixed selection becomes fully excluded.
            // With nothing selected, All returns true and the removal loop has no wells to visit.
            if (this.UserSelectionContent.All(w => w.IsExcluded))
            {
                foreach (var well in UserSelectionContent)
                {
                    well.RemoveItem("ISEXCLUDED");
                }
            }
            else
            {
                foreach (var well in UserSelectionContent)
                {
                    if (!well.IsExcluded)
                    {
                        well.AddItem("ISEXCLUDED", true);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ShowError("Toggle ON/OFF command failed", ex);
        }
    }
}
