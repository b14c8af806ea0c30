/*
 * Row of a discount list that keeps both a discount id and a product id; Editar raises
 * EditarDescuento carrying the discount id only.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaDescuento : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text NombreDescuento;
    public TMP_Text Procentaje;
    public TMP_Text DescripccionProducto;


    [SerializeField] public Image Background;
    [SerializeField] private GameEventIntSO EditarDescuento;
    private int idDescuento;
    private int idProducto;

    public void SetIdDescuento(int _id)
    {
        idDescuento = _id;
    }

    public void SetIdProducto(int _id)
    {
        idProducto = _id;
    }

    public void Editar()
    {
        EditarDescuento.Raise(idDescuento);
    }
}
