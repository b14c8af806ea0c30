using System.Globalization;
using TMPro;
using UnityEngine;

// Campo de formulario sobre un TMP_InputField
public class Campo : MonoBehaviour
{
    public TMP_InputField inputField;

    public void SetInput(string value)
    {
        inputField.text = value ?? "";
    }

    public string GetInput()
    {
        return (inputField.text ?? "").Trim();
    }

    // Numero sin separador de miles "." y con "," como decimal, leido con la cultura actual (es-CL en la tienda)
    public string GetValue()
    {
        return GetInput().Replace(".", "").Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
    }

    public void LimpiarInput()
    {
        inputField.text = "";
    }

    public void SetInteractable(bool state)
    {
        inputField.interactable = state;
    }

    // Telefono: '+' seguido solo de numeros, minimo 8 caracteres
    public bool CheckNumber(string numero)
    {
        return numero.Length >= 8 && numero.StartsWith("+") && NumericValidator.IsNumeric(numero.Substring(1));
    }
}
