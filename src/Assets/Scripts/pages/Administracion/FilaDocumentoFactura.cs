/*
 * Row of an invoice document list; Seleccionar raises SeleccionarDocumentoFactura with the
 * document id set through SetId.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaDocumentoFactura : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text Fecha;
    public TMP_Text RutEmisor;
    public TMP_Text NombreEmisor;

    [SerializeField] public Image Background;
    [SerializeField] private GameEventIntSO SeleccionarDocumentoFactura;
    private int idDocumento;

    public void SetId(int _id)
    {
        idDocumento = _id;
    }

    public void Seleccionar()
    {
        SeleccionarDocumentoFactura.Raise(idDocumento);
    }
}
