/*
 * A row for a service: its TMP_Text fields are filled from outside and SetId stores the row's id.
 * Seleccionar raises SeleccionarServicio and Agregar raises AgregarServicioACarro, each with that
 * id, or with 0 if SetId never ran.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaServicioVenta : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text IdServicio;
    public TMP_Text Categoria;
    public TMP_Text Nombre;
    public TMP_Text Descripcion;
    public TMP_Text Precio;
    public TMP_Text HH;

    public Image Background;
    public GameEventIntSO SeleccionarServicio;
    public GameEventIntSO AgregarServicioACarro;
    private int id;

    public void SetId(int _id)
    {
        id = _id;
    }

    public void Seleccionar()
    {
        SeleccionarServicio.Raise(id);
    }

    public void Agregar()
    {
        AgregarServicioACarro.Raise(id);
    }
}
