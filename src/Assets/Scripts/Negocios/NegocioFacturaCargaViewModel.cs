/// <summary>
/// Pricing record for one product at one branch: freight and ley rep as value and percentage,
/// credit and variation percentages, costs, and the final price with its neto and IVA.
/// </summary>
public class NegocioFacturaCargaViewModel
{
    public int IdProducto { get; set; }
    public int IdSucursal { get; set; }
    public decimal Flete { get; set; }
    public decimal FletePorcentaje { get; set; }
    public decimal LeyRep { get; set; }
    public decimal LeyRepPorcentaje { get; set; }
    public decimal CreditoPorcentaje { get; set; }
    public decimal CostoFacturaNeto { get; set; }
    public decimal CostoTotal { get; set; }
    public decimal VariacionPorcentaje { get; set; }
    public decimal PrecioFinal { get; set; }
    public decimal Iva { get; set; }
    public decimal Neto { get; set; }
}
