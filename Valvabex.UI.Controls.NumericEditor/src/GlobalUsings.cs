// DurationUnits, used by TimeEditor and TimeSpanParser, lives in Valvabex.UI.ViewModels.
global using Valvabex.UI.ViewModels;
