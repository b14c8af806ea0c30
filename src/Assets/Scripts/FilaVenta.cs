/*
 * Row of a sales summary. It shows the time, receipts and a total for each payment method, and is
 * tied to one document id.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaVenta : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text Hora;
    public TMP_Text Comprobantes;
    public TMP_Text TotalEfectivo;
    public TMP_Text TotalDebito;
    public TMP_Text TotalCredito;
    public TMP_Text TotalTranferencias;
    public TMP_Text TotalCtaCorriente;
    public TMP_Text TotalCheque;
    public TMP_Text TotalGeneral;

    public Image Background;
    public GameEventIntSO SeleccionarVenta;
    private int idDocumento;

    public void SetId(int _idDocumento)
    {
        idDocumento = _idDocumento;
    }

    public void Seleccionar()
    {
        // Raises the id last passed to SetId, or 0 if SetId was never called.
        SeleccionarVenta.Raise(idDocumento);
    }
}
