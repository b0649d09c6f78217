namespace LogBook.Core.Settings;

/// <summary>Display unit for distances.</summary>
public enum DistanceUnit { Kilometres, Miles }
