/*
 * Shows a category name by writing the given text into its label.
 */
using TMPro;
using UnityEngine;

public class PanelCategoria : MonoBehaviour
{
    public TMP_Text Nombre;
    public void SetText(string _text)
    {
        Nombre.text = _text;
    }

}
