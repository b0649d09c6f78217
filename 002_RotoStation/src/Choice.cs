namespace RotoStation;

/// <summary>
/// Opzione di un menu a tendina: mostra il testo, conserva il valore.
/// </summary>
public sealed record Choice<T>(T Value, string Text)
{
    /// <summary>
    /// Lists without a template show ToString, so Text appears, not Value.
    /// </summary>
    public override string ToString() => Text;
}
