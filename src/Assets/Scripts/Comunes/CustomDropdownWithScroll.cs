using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

// Autocompletado (ciudades, comunas): sugiere opciones mientras se escribe
public class CustomDropdownWithScroll : MonoBehaviour
{
    public TMP_InputField inputField;
    public GameObject listaSugerencias;
    public List<string> opciones = new List<string>();
    public List<string> sugerencias = new List<string>();

    private void Awake()
    {
        inputField.onValueChanged.AddListener(Filtrar);
    }

    private void Filtrar(string texto)
    {
        sugerencias = opciones.FindAll(o => texto != "" && o.IndexOf(texto, StringComparison.OrdinalIgnoreCase) >= 0);
        listaSugerencias.SetActive(sugerencias.Count > 0);
    }

    public void Seleccionar(int indice)
    {
        inputField.SetTextWithoutNotify(sugerencias[indice]);
        CerrarDropdown();
    }

    public void CerrarDropdown()
    {
        listaSugerencias.SetActive(false);
    }
}
