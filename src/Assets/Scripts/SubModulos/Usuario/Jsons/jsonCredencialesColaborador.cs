using System;

// Json que contendra las propiedades que se usaran para la sesion
[Serializable]
public class CredencialesColaborador
{
    public string Token { get; set; }
    public int id { get; set; }
    public string nombre { get; set; }
    /// <summary>
    /// Compared by exact string equality against SOCargo.Cargo in Desabiltiadora.
    /// </summary>
    public string cargo { get; set; }
    public string sucursal { get; set; }
    public int id_sucursal { get; set; }
}
