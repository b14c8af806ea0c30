/// <summary>
/// Request body holding only the branch id for a services query.
/// </summary>
public class TraerServiciosViewModel
{
    public int IdSucursal { get; set; }
}
