/// <summary>
/// Wraps a single IdOperario value as a one-field request body.
/// </summary>
public class IdOperarioViewModel
{
    public int IdOperario { get; set; }
}
