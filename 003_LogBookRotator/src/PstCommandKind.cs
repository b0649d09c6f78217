namespace LogBook.Rotator;

/// <summary>Cosa chiediamo al rotore/PST per questo giro.</summary>
public enum PstCommandKind { None, Azimuth, Stop, Query, Elevation, QueryElevation }
