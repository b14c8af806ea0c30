/// <summary>
/// Subcategory name, its parent category id, and its own nullable Id.
/// </summary>
public class AltaOModificacionSubcategoriaViewModel
{
    public int? Id { get; set; }
    public int IdCategoria { get; set; }
    public string Nombre { get; set; }
}
