using LogBook.Core.Contest;
using LogBook.Core.Domain;
using LogBook.Core.Stats;

namespace LogBook.Core.Cabrillo;

/// <summary>Format of the sent exchange as defined by the contest ruleset.</summary>
public enum SentExchangeKind { Serial, Fixed }
