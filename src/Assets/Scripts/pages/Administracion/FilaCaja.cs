/*
 * Row of a cash register list that shows text cells and, through Modificar, raises modificarCaja
 * with the id given by SetId.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaCaja : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text IdCaja;
    public TMP_Text Sucursal;
    public TMP_Text Nombre;

    [SerializeField] public Image Background;
    [SerializeField] private GameEventIntSO modificarCaja;
    private int id;


    public void SetId(int _id)
    {
        id = _id;
    }

    public void Modificar()
    {
        modificarCaja.Raise(id);
    }

}
