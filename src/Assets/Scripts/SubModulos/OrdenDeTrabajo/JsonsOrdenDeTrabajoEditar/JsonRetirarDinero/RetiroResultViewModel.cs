/// <summary>
/// Result holding a single decimal Monto value.
/// </summary>
public class RetiroResultViewModel
{
    public decimal Monto { get; set; }
}
