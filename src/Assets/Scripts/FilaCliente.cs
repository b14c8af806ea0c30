/*
 * Row of the clients list. It shows a client's fields, raises its rut for the detail view, and can
 * store its client in DataManager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaCliente : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text IdCliente;
    public TMP_Text Tipo;
    public TMP_Text Rut;
    public TMP_Text Nombre;
    public TMP_Text Email;
    public TMP_Text Telefono;
    public TMP_Text Credito;
    public TMP_Text Estado;

    public Image Background;
    public GameEventStringSO VerMasCliente;
    public Cliente cliente;
    private string rut;

    public void SetRut(string _rut)
    {
        rut = _rut;
    }

    public void VerMas()
    {
        VerMasCliente.Raise(rut);
    }

    // Copia el cliente para pegarlo en otro formulario
    public void Copiar()
    {
        // Overwrites any client copied earlier. The log prints the rut given to SetRut, not a
        // field of cliente.
        DataManager.Instance.ClienteCopiado = cliente;
        Debug.Log("Cliente copiado: " + rut);
    }
}
