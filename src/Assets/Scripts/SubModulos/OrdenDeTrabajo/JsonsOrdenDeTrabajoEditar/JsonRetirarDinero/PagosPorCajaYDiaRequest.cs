/*
 * Request body selecting payments by an IdCaja value and a date.
 */
using System;

public class PagosPorCajaYDiaRequest
{
    public int IdCaja { get; set; }
    public DateTime Fecha { get; set; }
}
