/*
 * Plain data for one service discount: id, name, percentage and last modification time.
 */
using System;

public class DescuentoActivoServicioViewModel
{
    public int IdDescuento { get; set; }
    public string NombreDescuento { get; set; }
    public float PorcentajeDescuento { get; set; }
    public DateTime FechaModificacion { get; set; }
}
