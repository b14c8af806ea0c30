/*
 * Component that writes a given string into its assigned TMP_Text.
 */
using TMPro;
using UnityEngine;

public class ElementoDeTexto : MonoBehaviour
{
    public TMP_Text texto;

    public void SetText(string text)
    {
        texto.text = text;
    }
}
