/*
 * A row for a product in the inventory list: its TMP_Text fields are filled from outside and SetId
 * stores the row's id. Seleccionar raises SeleccionarProducto with that id, so SetId has to run
 * first or the event carries 0.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaProducto : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text CodInterno;
    public TMP_Text CodRef;
    public TMP_Text CodProveedor;
    public TMP_Text Nombre;
    public TMP_Text Descripcion;
    public TMP_Text Medida;
    public TMP_Text FechaModificacion;
    public TMP_Text OEMs;
    public TMP_Text NPartes;
    public TMP_Text Marca;
    public TMP_Text Origen;

    public Image Background;
    public GameEventIntSO SeleccionarProducto;
    private int id;

    public void SetId(int _id)
    {
        id = _id;
    }

    public void Seleccionar()
    {
        SeleccionarProducto.Raise(id);
    }
}
