/// <summary>
/// Wraps a rut string as the key for a person lookup.
/// </summary>
public class ConsultaPersonaViewModel
{
    public string rut { get; set; }
}
