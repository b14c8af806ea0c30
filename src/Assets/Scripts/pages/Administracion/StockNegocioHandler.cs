/*
 * Adds up Cantidad over DataManager.Instance.stockConsultado; an empty collection gives 0.
 */
using System.Linq;
using UnityEngine;

public class StockNegocioHandler : MonoBehaviour
{
    public int CalcularStockTotal()
    {
        return DataManager.Instance.stockConsultado.Sum(s => s.Cantidad);
    }
}
