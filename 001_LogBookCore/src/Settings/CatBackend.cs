namespace LogBook.Core.Settings;

/// <summary>Which CAT backend to use. LAN is handled via the Hamlib/rigctld backend.</summary>
public enum CatBackend { None, IcomCiv, Hamlib, OmniRig }
