/// <summary>
/// Holds a single rut string and nothing else.
/// </summary>
public class CredencialesCliente
{
    public string rut { get; set; }
}
