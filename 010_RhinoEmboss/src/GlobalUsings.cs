// Names the part's files use without importing them: the kernel's string table and resource reader,
// the existing classes that read the hidden strings and embedded resources.
global using StringTable = ClayMeshing.StringTable;
global using ResourceDecoder = ClayMeshing.ResourceDecoder;
