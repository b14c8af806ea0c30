/*
 * Keeps a full option list and a filtered visible list behind a TMP_Dropdown. Typing in
 * searchInput keeps the options whose text contains the typed text, ignoring case, and reopens the
 * list. After each reset or filter, the dropdown shows "---" at index 0 followed by the visible
 * options, so index i maps to visibles[i - 1]. Choosing an option stores its id, writes its text
 * without re-filtering, closes the list and invokes OnValueChanged. Awake wires both listeners, so
 * lista and searchInput must be assigned first.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

// Dropdown con buscador: lo escrito en searchInput filtra las opciones de la lista
public class DropdownControllerWithSearch : MonoBehaviour
{
    public TMP_InputField searchInput;
    public TMP_Dropdown lista;
    public UnityEvent<int?> OnValueChanged = new UnityEvent<int?>();
    public int? SelectedId { get; set; }

    private List<DropdownOption> opciones = new List<DropdownOption>();
    private List<DropdownOption> visibles = new List<DropdownOption>();

    private void Awake()
    {
        lista.onValueChanged.AddListener(Seleccionar);
        searchInput.onValueChanged.AddListener(Filtrar);
    }

    public void SetOptions(List<DropdownOption> options)
    {
        opciones = new List<DropdownOption>(options);
        Reiniciar(-1);
    }

    public void InitializeWithNoOptions()
    {
        opciones = new List<DropdownOption>();
        Reiniciar(null);
    }

    // Selecciona sin avisar a los listeners
    public void SelectById(int id)
    {
        DropdownOption o = opciones.Find(x => x.Id == id);
        // An unknown id leaves SelectedId at -1 and the search text empty.
        SelectedId = o != null ? id : -1;
        searchInput.SetTextWithoutNotify(o != null ? o.Text : "");
    }

    public void CerrarDropdown()
    {
        lista.gameObject.SetActive(false);
    }

    private void Reiniciar(int? id)
    {
        SelectedId = id;
        searchInput.SetTextWithoutNotify("");
        Mostrar(opciones);
    }

    private void Filtrar(string texto)
    {
        // Any typing clears the selection to -1 until an option is chosen again.
        SelectedId = -1;
        Mostrar(opciones.FindAll(o => o.Text.IndexOf(texto, StringComparison.OrdinalIgnoreCase) >= 0));
        lista.gameObject.SetActive(true);
    }

    // La opcion 0 queda vacia para que elegir la primera opcion siempre cambie el valor
    private void Mostrar(List<DropdownOption> mostradas)
    {
        visibles = mostradas;
        List<string> textos = new List<string> { "---" };
        foreach (DropdownOption o in visibles) textos.Add(o.Text);
        lista.ClearOptions();
        lista.AddOptions(textos);
        lista.value = 0;
    }

    private void Seleccionar(int indice)
    {
        // Index 0, the "---" entry, and out-of-range values are ignored.
        if (indice < 1 || indice > visibles.Count) return;
        DropdownOption o = visibles[indice - 1];
        SelectedId = o.Id;
        searchInput.SetTextWithoutNotify(o.Text);
        CerrarDropdown();
        OnValueChanged.Invoke(o.Id);
    }
}
