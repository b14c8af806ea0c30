/*
 * Reformats and validates an identifier typed into a TMP input field, then raises a person or
 * company query event with it. CheckRut strips dashes, inserts one before the last character,
 * shifts the caret past the added dash, writes the text back and enables the query button only
 * when Rut.ValidaRut accepts the result. In foreign-ID mode it skips formatting and validation and
 * needs only non-empty text. The value sent comes from the separate rut field set by
 * AssingStringValue, and any response is forwarded to the Modal event.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro.Examples;
using TMPro;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

public class ConsultarCliente: MonoBehaviour
{
    [SerializeField]
    private TMP_Text OutText;
    [SerializeField]
    private TMP_InputField Contenido;
    public GameEventStringSO Modal;
    public TMP_Dropdown TipoCliente;
    public GameEventStringSO ConsultarRutPersona;
    public GameEventStringSO ConsultarRutEmpresa;
    string rut;
    public Button BotonConsulta;
    public bool defaultEmpresa;
    public bool dniExtranjero;
    public void EsExtranjero(bool state)
    {
        dniExtranjero = state;
    }
    void OnEnable()
    {
        // Each time the object is enabled, the button is disabled and foreign-ID mode is reset;
        // dropdown index 1 is the company option.
        BotonConsulta.interactable = false;
        dniExtranjero = false;
        if (defaultEmpresa)
        {
            TipoCliente.value = 1;
            TipoCliente.RefreshShownValue();
        }
    }
    public void CheckRut(string _rut)
    {

        if (dniExtranjero)
        {
            SetInput(_rut);
            OutText.text = "";
            BotonConsulta.interactable = _rut != "";
            return;
        }
        int cursorPosition = Contenido.caretPosition;
        _rut = _rut.Replace("-", "");
        if (_rut.Length > 1)
        {
            _rut = _rut.Insert(_rut.Length - 1, "-");
            
            // Typing "12" with the caret at 2 gives "1-2"; the caret moves to min(4, 3) = 3, the
            // end. Longer text moves the caret by one for the dash, clamped to the length.
            if (_rut.Length == 3)
            {
                Contenido.stringPosition = Mathf.Min(cursorPosition + 2, _rut.Length);
            }
            else
            {
                Contenido.stringPosition = Mathf.Min(cursorPosition + 1, _rut.Length);
            }
        }
        SetInput(_rut);
        if (Rut.ValidaRut(_rut))
        {
            OutText.text = "";
            BotonConsulta.interactable = true;

        }
        else
        {
            OutText.text = "Rut inválido";
            BotonConsulta.interactable = false;
        }
    }
    public void AssingStringValue(string texto)
    {
        rut = texto;
    }
    public void RespuestaConsulta(string mensaje)
    {
        Debug.Log("RespuestaConsulta " + mensaje);
        Modal.Raise(mensaje);
    }
    public void ConsultarRutIngresado()
    {
        // Dropdown indexes other than 0 and 1 raise no event. This sends the rut field, not the
        // field's text, so it is null until AssingStringValue runs.
        if (TipoCliente.value == 0)
        {
            ConsultarRutPersona.Raise(rut);
        }
        else if (TipoCliente.value == 1)
        {
            Debug.Log("ConsultarDatosEmpresa");
            ConsultarRutEmpresa.Raise(rut);
        }
    }
    public void ConsultarPersona(string rut)
    {
        ConsultarRutPersona.Raise(rut);
    }
    public void ConsultarEmpresa(string rut)
    {
        ConsultarRutEmpresa.Raise(rut);
    }
    public void SetInput(string _input)
    {
        Contenido.text = _input;
    }

}
