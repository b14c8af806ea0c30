/// <summary>
/// Looks up a vehicle by its Patente string, the only field.
/// </summary>
public class TraerVehiculoViewModel
{
    public string Patente { get; set; }
}
