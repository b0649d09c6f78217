namespace LogBook.Core.Settings;

/// <summary>Backend engine of the logbook database.</summary>
public enum DatabaseKind { Sqlite, MySql }
