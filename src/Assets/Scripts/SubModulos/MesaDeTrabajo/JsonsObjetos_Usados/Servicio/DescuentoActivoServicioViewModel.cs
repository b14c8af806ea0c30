using System;

public class DescuentoActivoServicioViewModel
{
    public int IdDescuento { get; set; }
    public string NombreDescuento { get; set; }
    public float ProcentajeDescuento { get; set; }
    public DateTime FechaModificacion { get; set; }
}
