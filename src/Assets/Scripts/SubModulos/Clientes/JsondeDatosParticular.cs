/*
 * Data shapes for a private person's details and for a company. The company nests Direccion and
 * Contacto objects instead of flat address and phone strings.
 */
using System;

[Serializable]
public class DatosParticular
{
    public string id_rut { get; set; } = string.Empty;
    public string nombre { get; set; } = string.Empty;
    public string fecha_nacimiento { get; set; } = string.Empty;
    public string direccion { get; set; } = string.Empty;
    public string comuna { get; set; } = string.Empty;
    public string ciudad { get; set; } = string.Empty;
    public string telefono_principal { get; set; } = string.Empty;
    public string telefono_secundario { get; set; } = string.Empty;
    public string email { get; set; } = string.Empty;
}


/// <summary>
/// Unlike DatosParticular, these properties have no defaults, so an unfilled Empresa holds nulls,
/// including the nested direccion and contacto.
/// </summary>
public class Empresa
{
    public string rut_empresa { get; set; }
    public string razon_social { get; set; }
    public string giro { get; set; }
    public Direccion direccion { get; set; }
    public Contacto contacto { get; set; }
}
