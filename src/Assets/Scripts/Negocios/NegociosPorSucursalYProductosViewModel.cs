/*
 * Request body pairing one branch id with a list of product ids.
 */
using System.Collections.Generic;

public class NegociosPorSucursalYProductosViewModel
{
    public int IdSucursal { get; set; }
    public List<int> IdProductos { get; set; } = new List<int>();
}
