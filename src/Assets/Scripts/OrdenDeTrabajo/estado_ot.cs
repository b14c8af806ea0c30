/// <summary>
/// Names two estado_ot values with explicitly fixed numeric codes.
/// </summary>
public enum estado_ot
{
    LISTO = 3,
    CANCELADO = 4
}
