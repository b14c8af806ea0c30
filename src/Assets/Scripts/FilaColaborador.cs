/*
 * Row of the collaborators list. It holds text slots for one collaborator's data, a background
 * image, and an id set through SetId.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaColaborador : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text IdColaborador;
    public TMP_Text Nombre;
    public TMP_Text Rut;
    public TMP_Text Cargo;
    public TMP_Text Sucursal;
    public TMP_Text Email;
    public TMP_Text Telefono;
    public TMP_Text Estado;

    public Image Background;
    private int id;

    public void SetId(int _id)
    {
        id = _id;
    }
}
