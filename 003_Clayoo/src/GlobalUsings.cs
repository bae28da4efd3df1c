// Names the part's files use without importing them: the localization resources and the kernel's
// string table.
global using Localization = LocalizationGlobal.Localization;
global using StringLookup = ClayMeshing.StringTable;
