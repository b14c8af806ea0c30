/*
 * Row of a category report holding only the text cells and background image that fill it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaCategoriaReporte : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text Categoria;
    public TMP_Text CantidadTotal;
    public TMP_Text ValorTotal;

    [SerializeField] public Image Background;

}
