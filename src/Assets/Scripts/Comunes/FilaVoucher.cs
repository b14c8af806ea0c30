/*
 * Shows one voucher in its text fields. SetId stores the voucher's id and Seleccionar raises
 * SeleccionarVoucher with it, sending 0 if SetId was never called.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaVoucher : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text Fecha;
    public TMP_Text RutCliente;
    public TMP_Text NombreCliente;
    public TMP_Text Vendedor;
    public TMP_Text Total;

    public Image Background;
    public GameEventIntSO SeleccionarVoucher;
    private int idVoucher;

    public void SetId(int _id)
    {
        idVoucher = _id;
    }

    public void Seleccionar()
    {
        SeleccionarVoucher.Raise(idVoucher);
    }
}
