/*
 * Row of a product's discounts; Quitar and Modificar raise separate events that both carry the one
 * discount id set by SetId.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaDescuentoProducto : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text Descuento;
    public TMP_Text Procentaje;
    public TMP_Text Fecha;
    public TMP_Text ValorConDescuento;

    [SerializeField] public Image Background;
    [SerializeField] private GameEventIntSO QuitarDescuento;
    [SerializeField] private GameEventIntSO ModificarDescuento;
    /// <summary>
    /// Stays 0 until SetId is called, so an event raised before that carries 0.
    /// </summary>
    private int idDescuento;


    public void SetId(int _id)
    {
        idDescuento = _id;
    }

    public void Quitar()
    {
        QuitarDescuento.Raise(idDescuento);
    }

    public void Modificar()
    {
        ModificarDescuento.Raise(idDescuento);
    }

}
