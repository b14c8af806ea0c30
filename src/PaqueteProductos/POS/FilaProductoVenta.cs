/*
 * A row for a product in a sale list: its TMP_Text fields are filled from outside, and two ids are
 * stored through SetId and SetIdUbicacionStock. VerDetalle and Agregar pass those ids on by
 * calling Raise on the VerDetalleProducto and AgregarProductoACarro event assets.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaProductoVenta : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text CodInterno;
    public TMP_Text CodProveedor;
    public TMP_Text Descripcion;
    public TMP_Text Marca;
    public TMP_Text Subgrupo;
    public TMP_Text Medida;
    public TMP_Text Stock;
    public TMP_Text Ubicacion;
    public TMP_Text Precio;

    public Image Background;
    public GameEventIntSO VerDetalleProducto;
    public GameEventIntIntSO AgregarProductoACarro;
    public int StockAmount;
    private int id;
    private int idUbicacionStock;

    public void SetId(int _id)
    {
        id = _id;
    }

    public void SetIdUbicacionStock(int _idUbicacionStock)
    {
        idUbicacionStock = _idUbicacionStock;
    }

    public void VerDetalle()
    {
        VerDetalleProducto.Raise(id);
    }

    /// <summary>
    /// Both ids stay 0 unless SetId and SetIdUbicacionStock ran first.
    /// </summary>
    public void Agregar()
    {
        AgregarProductoACarro.Raise(id, idUbicacionStock);
    }
}
