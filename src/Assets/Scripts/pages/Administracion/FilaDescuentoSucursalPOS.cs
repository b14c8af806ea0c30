/*
 * Row showing a branch discount with its discounted price; AplicarDescuento raises the
 * EditarDescuento event with the id set by SetIdDescuento.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaDescuentoSucursalPOS : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text NombreDescuento;
    public TMP_Text Porcentaje;
    public TMP_Text PrecioConDescuento;

    [SerializeField] public Image Background;
    [SerializeField] private GameEventIntSO EditarDescuento;
    private int idDescuento;

    public void SetIdDescuento(int _id)
    {
        idDescuento = _id;
    }

    public void AplicarDescuento()
    {
        EditarDescuento.Raise(idDescuento);
    }
}
