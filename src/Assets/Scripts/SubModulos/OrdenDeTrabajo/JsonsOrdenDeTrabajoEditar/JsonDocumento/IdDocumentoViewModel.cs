/// <summary>
/// Wraps a single document id as a one-field request body.
/// </summary>
public class IdDocumentoViewModel
{
    public int IdDocumento { get; set; }
}
