using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaStock : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text Sucursal;
    public TMP_Text NombreUbicacion;
    public TMP_Text Cantidad;
    public TMP_Text CantidadCritica;

    public Image Background;
    public GameObject[] Edicion = new GameObject[0]; // controles de edicion del prefab
    private int id;

    public void SetId(int _id)
    {
        id = _id;
    }

    // Solo lectura (detalle de producto en el POS)
    public void DeshabilitarEdicion()
    {
        // Every entry must be assigned, because a null one throws here. An empty array hides
        // nothing.
        foreach (GameObject g in Edicion)
        {
            g.SetActive(false);
        }
    }
}
