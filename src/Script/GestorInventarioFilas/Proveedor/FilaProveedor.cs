/*
 * A row of TMP_Text fields for a Proveedor: Seleccionar raises SeleccionarProveedor with the id
 * stored by SetId, which is 0 until SetId runs.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaProveedor : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text IdProveedor;
    public TMP_Text Rut;
    public TMP_Text Nombre;
    public TMP_Text CantidadProductos;
    public TMP_Text Estado;

    public Image Background;
    public GameEventIntSO SeleccionarProveedor;
    private int id;

    public void SetId(int _id)
    {
        id = _id;
    }

    public void Seleccionar()
    {
        SeleccionarProveedor.Raise(id);
    }
}
