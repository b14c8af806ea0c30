/*
 * Reformats and validates an identifier typed into a TMP input field, then raises a single query
 * event and shows the reply in a text label. CheckRut rejects text made only of zeros, inserts a
 * dash before the last character, moves the caret and enables the button only when Rut.ValidaRut
 * accepts the result. The queried value comes from the rut field set by AssingStringValue.
 */
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.UI;
using TMPro.Examples;
using TMPro;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

public class ConsultarRutCliente: MonoBehaviour
{
    [SerializeField]
    private TMP_Text OutText;// OutputText
    [SerializeField]
    private TMP_InputField Contenido;// InputContent
    [SerializeField]
    private TMP_Text OutConsultaText;// OutputConsulta
    public GameEventStringSO ConsultarRut;
    string rut;
    public Button BotonConsulta;
    void OnEnable()
    {
        BotonConsulta.interactable = false;
    }
    public void CheckRut(string _rut)
    {
        
        int cursorPosition = Contenido.caretPosition;
        _rut = _rut.Replace("-", "");
        // Input such as "0-00" becomes "000" and is rejected here, before the field is rewritten,
        // so the typed dashes stay in the field.
        if (_rut.Length > 0 && _rut.All(c => c == '0') )
        {
            OutText.text = "Rut inválido - solo contiene ceros";
            BotonConsulta.interactable = false;
            return;
        }
        if (_rut.Length > 1)
        {
            // For example, "123456789" becomes "12345678-9" and the caret advances by one.
            _rut = _rut.Insert(_rut.Length - 1, "-");
            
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
        OutConsultaText.text = mensaje;
    }
    public void ConsultarRutIngresado()
    {
        // The previous reply is cleared before the new query is raised.
        OutConsultaText.text = "";
        ConsultarRut.Raise(rut);
    }
    public void SetInput(string _input)
    {
        Contenido.text = _input;
    }

}
