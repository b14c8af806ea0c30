/*
 * Models for a logged-in collaborator and the parts it nests: person, contact, address, role,
 * permission flags and branch. A new Colaborador creates each nested object, so they can be read
 * before any data is loaded.
 */
using System;

[Serializable]
public class Colaborador
{
    public int id { get; set; }
    public string rut_persona { get; set; } = string.Empty;
    /// <summary>
    /// fecha_alta is non-nullable, while fecha_baja may be null.
    /// </summary>
    public DateTime fecha_alta { get; set; }
    public DateTime? fecha_baja { get; set; }
    public string password { get; set; }
    public int id_cargo { get; set; }
    public int id_permisos { get; set; }
    public bool estado { get; set; }
    public int id_sucursal { get; set; }

    /// <summary>
    /// The ids above and the nested objects here are separate fields, and nothing in this class
    /// keeps them in step.
    /// </summary>
    public Persona Persona { get; set; } = new();
    public Permisos Permisos { get; set; } = new Permisos();
    public Cargo Cargo { get; set; } = new Cargo();
    public Sucursal Sucursal { get; set; } = new Sucursal();
}




[Serializable]
public class Persona
{
    public string rut_persona { get; set; } = string.Empty;
    public string nombre_completo { get; set; } = string.Empty;
    public string fecha_nacimiento { get; set; } = string.Empty;
    public int id_direccion { get; set; }
    public int id_contacto { get; set; }

    /// <summary>
    /// Created empty, so Contacto and Direccion on a new Persona are never null.
    /// </summary>
    public Contacto Contacto { get; set; } = new Contacto();
    public Direccion Direccion { get; set; } = new Direccion();
}

[Serializable]
public class Contacto
{
    public string telefono_principal { get; set; } = string.Empty;
    public string telefono_secundario { get; set; } = string.Empty;
    public string email { get; set; } = string.Empty;
}



[Serializable]
public struct GenericType
{
    /// <summary>
    /// Both properties are private, so only code inside the struct can reach them.
    /// </summary>
    private int id {  get; set; }
    private string name {  get; set; }
}

[Serializable]
public class Cargo
{
    public int id { get; set; }
    public string cargo { get; set; } = string.Empty;
}
[Serializable]
public class Permisos {
    public int id { get; set; }
    /// <summary>
    /// Five plain permission flags, all false by default.
    /// </summary>
    public bool permiso_1 { get; set; }
    public bool permiso_2 { get; set; }
    public bool permiso_3 { get; set; }
    public bool permiso_4 { get; set; }
    public bool permiso_5 { get; set; }
}

[Serializable]
public class Direccion
{
    /// <summary>
    /// No defaults here, so an unset address part is null rather than empty.
    /// </summary>
    public string direccion { get; set; }
    public string comuna { get; set; }
    public string ciudad { get; set; }
}
