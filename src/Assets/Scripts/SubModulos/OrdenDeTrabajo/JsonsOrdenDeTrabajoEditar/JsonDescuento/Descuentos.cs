/*
 * Branch discount with an optional start and end date, a no-end flag, a name, an active flag and a
 * percentage.
 */
using System;


[Serializable]
public class Descuento {
    public int? Id { get; set; }
    public int IdSucursal { get; set; }
    public DateTime? FechaInicio { get; set; } = null;
    /// <summary>
    /// Both dates default to null; SinTermino is a separate flag that sits alongside FechaTermino.
    /// </summary>
    public DateTime? FechaTermino { get; set; } = null;
    public DateTime FechaModificacion { get; set; }
    public bool SinTermino { get; set; }
    public string NombreDescuento { get; set; } = string.Empty;
    public bool Estado { get; set; }
    public float PorcentajeDescuento { get; set; }
}
