/// <summary>
/// Category name with a nullable Id, so a body can omit it.
/// </summary>
public class AltaOModificacionCategoriaViewModel
{
    public int? Id { get; set; }
    public string Nombre { get; set; }
}
