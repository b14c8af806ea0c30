/*
 * Row of a branch's discounts that stores a discount id and raises EditarDescuento with it when
 * Editar runs.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaDescuentoSucursal : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text NombreDescuento;
    public TMP_Text Porcentaje;
    public TMP_Text Estado;
    private int idDescuento;

    [SerializeField] public Image Background;
    [SerializeField] private GameEventIntSO EditarDescuento;

    public void SetIdDescuento(int _id)
    {
        idDescuento = _id;
    }

    public void Editar()
    {
        EditarDescuento.Raise(idDescuento);
    }
}
