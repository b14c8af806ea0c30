/*
 * Client record whose dates are kept as plain strings, and whose credit, client type, address and
 * contact are referenced by integer id rather than nested objects.
 */
using System;

[Serializable]
public class Cliente
{
    public int id { get; set; }
    public string id_rut { get; set; } = string.Empty;
    public string nombre { get; set; } = string.Empty;
    public string fecha_alta { get; set; } = string.Empty;
    public string fecha_baja { get; set; } = string.Empty;
    public bool estado { get; set; }
    public string email { get; set; } = string.Empty;
    public string telefono_principal { get; set; } = string.Empty;
    public bool posee_credito { get; set; }
    public int id_credito { get; set; }
    public int id_tipoCliente { get; set; }
    public int id_direccion { get; set; }
    public int id_contacto { get; set; }
}
