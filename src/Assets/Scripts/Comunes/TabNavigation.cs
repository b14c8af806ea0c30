/*
 * On Tab, moves focus to the next usable input field, cycling in the order the fields were
 * registered.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

// Tab pasa al siguiente campo, en el orden en que se agregaron
public class TabNavigation : MonoBehaviour
{
    private List<TMP_InputField> campos = new List<TMP_InputField>();

    public void AgregarInputFields(TMP_InputField[] inputFields)
    {
        // Fields destroyed by Unity compare equal to null, so they are pruned before new ones are
        // added. Duplicate fields are skipped.
        campos.RemoveAll(c => c == null);
        foreach (TMP_InputField c in inputFields)
        {
            if (!campos.Contains(c)) campos.Add(c);
        }
    }

    public void QuitarInputFields(TMP_InputField[] inputFields)
    {
        foreach (TMP_InputField c in inputFields)
        {
            campos.Remove(c);
        }
    }

    private void Update()
    {
        if (!Input.GetKeyDown(KeyCode.Tab)) return;
        // With no field focused this is -1, so the search starts at index 0. An empty list never
        // enters the loop.
        int actual = campos.FindIndex(c => c != null && c.isFocused);
        for (int i = 1; i <= campos.Count; i++)
        {
            TMP_InputField c = campos[(actual + i) % campos.Count];
            if (c != null && c.gameObject.activeInHierarchy && c.interactable)
            {
                c.ActivateInputField();
                return;
            }
        }
    }
}
