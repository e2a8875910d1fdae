/*
 * Groups well annotations and data by category. Each category key maps to a dictionary from well
 * position ID to a value. The constructor creates all fourteen categories empty, so each named
 * accessor finds its key from the start. AddAnnotations reads marker keys out of each well's
 * UnifiedWellData into the role and colour categories, and AddRawData copies the wells' contents.
 * RestoreAnnotations writes those categories back into a well collection. AnnotationsCount and
 * AnnotatedPositions summarise every category except raw data.
 */
namespace Valvabex.UI.Analysis;

using System.Collections.Generic;
using Valvabex.UI.Common;
using Valvabex.UI.ViewModels;

public class AnalysisParameters : Dictionary<string, Dictionary<string, object>>
{
    public AnalysisParameters()
    {
        Add(RawDataKey, new Dictionary<string, object>());
        Add(UnknownPositionsKey, new Dictionary<string, object>());
        Add(BlankPositionsKey, new Dictionary<string, object>());
        Add(StandardPositionsKey, new Dictionary<string, object>());
        Add(ConstPositivePositionKey, new Dictionary<string, object>());
        Add(ConstNegativePositionKey, new Dictionary<string, object>());
        Add(AnalysisResultsKey, new Dictionary<string, object>());
        Add(ConcentrationValuesKey, new Dictionary<string, object>());
        Add(DilutionValuesKey, new Dictionary<string, object>());
        Add(RatioValuesKey, new Dictionary<string, object>());
        Add(AcceptorValuesKey, new Dictionary<string, object>());
        Add(DonorValuesKey, new Dictionary<string, object>());
        Add(ForegroundsKey, new Dictionary<string, object>());
        Add(BackgroundsKey, new Dictionary<string, object>());
    }

    /// <summary>
    /// Building from wells also captures foreground and background colours. AddAnnotations skips
    /// colours by default.
    /// </summary>
    public AnalysisParameters(IEnumerable<Common.IPositionedItem> wells)
        : this()
    {
        AddAnnotations(wells, append: false, skipColors: false);
    }

    public Dictionary<string, object> RawData { get { return this[RawDataKey]; } }
    public Dictionary<string, object> Blanks { get { return this[BlankPositionsKey]; } }
    public Dictionary<string, object> PositiveControls { get { return this[ConstPositivePositionKey]; } }
    public Dictionary<string, object> NegativeControls { get { return this[ConstNegativePositionKey]; } }
    public Dictionary<string, object> Standards { get { return this[StandardPositionsKey]; } }
    public Dictionary<string, object> Unknowns { get { return this[UnknownPositionsKey]; } }
    public Dictionary<string, object> AnalysisResults { get { return this[AnalysisResultsKey]; } }
    public Dictionary<string, object> Concentrations { get { return this[ConcentrationValuesKey]; } }
    public Dictionary<string, object> Dilutions { get { return this[DilutionValuesKey]; } }
    public Dictionary<string, object> Ratios { get { return this[RatioValuesKey]; } }
    public Dictionary<string, object> Acceptors { get { return this[AcceptorValuesKey]; } }
    public Dictionary<string, object> Donors { get { return this[DonorValuesKey]; } }
    public Dictionary<string, object> Foregrounds { get { return this[ForegroundsKey]; } }
    public Dictionary<string, object> Backgrounds { get { return this[BackgroundsKey]; } }
    /// <summary>
    /// Sums the entries of every category except raw data, so results, concentrations, dilutions,
    /// ratios, acceptors and donors count too. A well marked both UNK and BLK counts twice. For
    /// example, 3 unknowns, 2 blanks and 1 standard give 6.
    /// </summary>
    public int AnnotationsCount
    {
        get
        {
            var count = 0;
            foreach (var kpair in this)
            {
                if (kpair.Key != RawDataKey)
                {
                    count += kpair.Value.Count;
                }
            }

            return count;
        }
    }

    /// <summary>
    /// Adds one WellCoordinate per entry in each category other than raw data, built from the
    /// entry's position ID string. A new collection is built on every read.
    /// </summary>
    public Common.WellCoordinateCollection AnnotatedPositions
    {
        get
        {
            var positions = new Common.WellCoordinateCollection();
            foreach (var kpair in this)
            {
                if (kpair.Key != RawDataKey)
                {
                    foreach (var posKV in kpair.Value)
                    {
                        positions.Add(new Common.WellCoordinate(posKV.Key));
                    }
                }
            }

            return positions;
        }
    }

    public void AddRawData(IEnumerable<Common.IPositionedItem> results, bool append = false)
    {
        var raw = RawData;
        // Without append, the previous raw data is discarded. With append, a position that is
        // already present makes Dictionary.Add throw ArgumentException.
        if (!append)
        {
            raw.Clear();
        }

        foreach (var item in results)
        {
            // Wells with null content are skipped, so raw data holds only positions that have a
            // value.
            if (item.Content != null)
                raw.Add(item.Position.PositionID, item.Content);
        }
    }

    public void AddAnnotations(IEnumerable<Common.IPositionedItem> wells, bool append = false, bool skipColors = true)
    {
        var unknowns = Unknowns;
        var stds = Standards;
        var blks = Blanks;
        var positives = PositiveControls;
        var negatives = NegativeControls;
        var foregrounds = Foregrounds;
        var backgrounds = Backgrounds;
        // Only the seven role and colour categories are reset here. Raw data, results,
        // concentrations, dilutions, ratios, acceptors and donors are kept.
        if (!append)
        {
            unknowns.Clear();
            stds.Clear();
            blks.Clear();
            positives.Clear();
            negatives.Clear();
            backgrounds.Clear();
            foregrounds.Clear();
        }
        foreach (var well in wells)
        {
            var position = well.Position.PositionID;
            // Each well's content is expected to be UnifiedWellData; otherwise wwell is null and
            // the ContainsKey call below throws.
            var wwell = well.Content as UnifiedWellData;
            // The markers are tested independently, so one well can enter several categories. The
            // value stored is the marker text itself.
            if (wwell.ContainsKey("UNK"))
            {
                unknowns.Add(position, "UNK");
            }
            if (wwell.ContainsKey("BLK"))
            {
                blks.Add(position, "BLK");
            }
            if (wwell.ContainsKey("POS"))
            {
                positives.Add(position, "POS");
            }
            if (wwell.ContainsKey("NEG"))
            {
                negatives.Add(position, "NEG");
            }
            if (wwell.ContainsKey("STD"))
            {
                // For standards, the stored value is the well's entry under the CONCENTRATION key,
                // not the marker. RestoreAnnotations later writes that value back under "STD".
                var std = wwell.GetValue(AnalysisParameters.ConcentrationValuesKey);
                stds.Add(position, std);
            }
            // Colours are collected only when skipColors is false. The wells constructor passes
            // false; the default is true.
            if (!skipColors)
            {
                if (wwell.ContainsKey("FORECLOR"))
                {
                    var foreground = wwell.GetValue("FORECLOR");
                    foregrounds.Add(position, foreground);
                }
                if (wwell.ContainsKey("BACKCOLOR"))
                {
                    var background = wwell.GetValue("BACKCOLOR");
                    backgrounds.Add(position, background);
                }
            }
        }
    }

    /// <summary>
    /// Every well's content is cleared before the categories are written back. Any key that is not
    /// held in these seven categories is therefore gone afterwards, and raw data and the other
    /// value categories are not restored.
    /// </summary>
    public void RestoreAnnotations(Common.IWellCollection wells)
    {
        var unknowns = Unknowns;
        var stds = Standards;
        var blks = Blanks;
        var positives = PositiveControls;
        var negatives = NegativeControls;
        var foregrounds = Foregrounds;
        var backgrounds = Backgrounds;
        foreach (var well in wells)
        {
            var wwell = well.Content as UnifiedWellData;
            wwell.Clear();
        }

        // Each category writes its own key, so the order of these calls does not change the
        // result. A standard well gets its saved concentration under "STD", and nothing is written
        // under CONCENTRATION.
        AddToWells(wells, unknowns, "UNK");
        AddToWells(wells, stds, "STD");
        AddToWells(wells, positives, "POS");
        AddToWells(wells, negatives, "NEG");
        AddToWells(wells, blks, "BLK");
        AddToWells(wells, foregrounds, "FORECLOR");
        AddToWells(wells, backgrounds, "BACKCOLOR");
    }

    /// <summary>
    /// These strings are the category keys of this dictionary. ConcentrationValuesKey is also the
    /// key read from each standard well.
    /// </summary>
    public const string RawDataKey = "RAWDATA";
    public const string UnknownPositionsKey = "UNKNOWN";
    public const string BlankPositionsKey = "BLANK";
    public const string StandardPositionsKey = "STANDARD";
    public const string ConcentrationValuesKey = "CONCENTRATION";
    public const string ConstPositivePositionKey = "POSITIVE";
    public const string ConstNegativePositionKey = "NEGATIVE";
    public const string AnalysisResultsKey = "RESULT";
    public const string ForegroundsKey = "FOREGROUND";
    public const string BackgroundsKey = "BACKGROUND";
    public const string DilutionValuesKey = "DILUTION";
    public const string RatioValuesKey = "RATIO";
    public const string AcceptorValuesKey = "ACCEPTOR";
    public const string DonorValuesKey = "DONOR";

    /// <summary>
    /// Looks up every stored position in wells and writes the category value under key on that
    /// well's UnifiedWellData.
    /// </summary>
    private static void AddToWells(Common.IWellCollection wells, Dictionary<string, object> dict, string key)
    {
        foreach (var kpair in dict)
        {
            var well = wells.GetItem(kpair.Key).Content as UnifiedWellData;
            well[key] = kpair.Value;
        }
    }
}
