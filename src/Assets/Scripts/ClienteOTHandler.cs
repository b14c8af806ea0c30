/*
 * Runs the client part of an OT form: it fills the fields from a copied client or from a consulted
 * person or company in DataManager, checks them, and hands back a ClienteGenerico. ValidarCliente
 * reads every field into the private ClienteActual and builds a warning text. GetCliente returns
 * ClienteActual only when validation passes; otherwise it shows the warning through the Modal
 * event and returns null. Changing the client-type dropdown wipes the form, and fields are locked
 * when OTHandler reports the OT as CANCELADO or LISTO.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ClienteOTHandler : MonoBehaviour
{
    public OTHandler OTHandler;
    [SerializeField] private TMP_Text Output_Text;

    [Header("Campos Cliente")]
    [Space]
    public TMP_Dropdown TipoCliente;

    [SerializeField] private Campo Rut_field;
    [SerializeField] private Campo NombreRazonSocial_field;
    [SerializeField] private Campo Email_field;
    [SerializeField] private Campo telefono_principal_field;
    [SerializeField] private Campo telefono_secundario_field;
    [SerializeField] private Campo calle_field;
    [SerializeField] private Campo comuna_field;
    [SerializeField] private Campo ciudad_field;

    [SerializeField] private CustomDropdownWithScroll CiudadScroll;
    [SerializeField] private CustomDropdownWithScroll ComunaScroll;

    [SerializeField] private Campo[] Campos;
    public TMP_InputField[] inputFields;

    public GameEventStringSO Modal;

    private string warning;
    public ConsultarCliente consultarCliente;
    public Button BuscarRut;
    public Toggle Extranjero;
    /// <summary>
    /// When true, ValidarCliente accepts any non-empty RUT without calling Rut.ValidaRut. It is set
    /// through EsExtranjero and reset by LimpiarCliente.
    /// </summary>
    public bool dniExtranjero;

    [SerializeField] GameObject PegarDatosDelClienteButton;

    public void EsExtranjero(bool state)
    {
        dniExtranjero = state;
    }

    private void OnEnable()
    {
        // The listener is registered on enable and removed in OnDisable, so it is not attached
        // twice after re-enabling.
        TipoCliente.onValueChanged.AddListener(OnTipoClienteChanged);
        HandlePegarButton();
    }

    private void OnDisable()
    {
        TipoCliente.onValueChanged.RemoveListener(OnTipoClienteChanged);
    }

    /// <summary>
    /// The paste button appears only when DataManager holds a copied client with a non-empty
    /// id_rut. It is hidden anyway for a CANCELADO or LISTO OT, and a result of -1 from IdEstadoOT
    /// skips that check.
    /// </summary>
    void HandlePegarButton()
    {
        if(DataManager.Instance.ClienteCopiado.id_rut == string.Empty)
        {
            PegarDatosDelClienteButton.SetActive(false);
        }else
        {
            PegarDatosDelClienteButton.SetActive(true);
        }
        int IDEstadoOT = OTHandler.IdEstadoOT();
        if (IDEstadoOT != -1)
        {
            if (IDEstadoOT == (int)estado_ot.CANCELADO || IDEstadoOT == (int)estado_ot.LISTO)
            {
                PegarDatosDelClienteButton.SetActive(false);
            }
        }

    }

    private void OnTipoClienteChanged(int value)
    {
        LimpiarCliente();
        AsignarTipoCliente();
    }

    public void cerrarDropdowns()
    {
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }

    /// <summary>
    /// These are working copies: ClienteActual collects validated values, and the other three keep
    /// the last source loaded by the Populate methods.
    /// </summary>
    private ClienteGenerico ClienteActual = new ClienteGenerico();
    private Empresa EmpresaConsultada = new Empresa();
    private Persona ParticularConsultado = new Persona();
    private Cliente ClienteGuardado = new Cliente();


    public void PopulateClienteGuardadoData()
    {
        Debug.Log("PopulateClienteGuardadoData");
        ClienteGuardado = DataManager.Instance.ClienteCopiado;

        // The foreign toggle is turned on whenever the stored RUT fails Rut.ValidaRut.
        Extranjero.isOn = !Rut.ValidaRut(ClienteGuardado.id_rut);
        Rut_field.SetInput(ClienteGuardado.id_rut);
        NombreRazonSocial_field.SetInput(ClienteGuardado.nombre);

        Email_field.SetInput(ClienteGuardado.email);

        telefono_principal_field.SetInput(ClienteGuardado.telefono_principal);

        // Only RUT, name, email and main phone come from the copied client. The address fields
        // keep whatever they held, and CompletarTarea is not called on this path.
        ClienteActual.TipoCliente = ClienteGuardado.id_tipoCliente;
        cerrarDropdowns();
    }

    public void PopulateClientePersonaData()
    {
        ParticularConsultado = DataManager.Instance.PersonaConsultada;
        Extranjero.isOn = !Rut.ValidaRut(ParticularConsultado.rut_persona);
        Rut_field.SetInput(ParticularConsultado.rut_persona);
        NombreRazonSocial_field.SetInput(ParticularConsultado.nombre_completo);

        Email_field.SetInput(ParticularConsultado.Contacto.email);

        telefono_principal_field.SetInput(ParticularConsultado.Contacto.telefono_principal);

        calle_field.SetInput(ParticularConsultado.Direccion.direccion);
        comuna_field.SetInput(ParticularConsultado.Direccion.comuna);
        ciudad_field.SetInput(ParticularConsultado.Direccion.ciudad);
        telefono_secundario_field.SetInput(ParticularConsultado.Contacto.telefono_secundario);
        cerrarDropdowns();
        ClienteActual.TipoCliente = (int)tipo_cliente.Particular;

        // A person loaded into a CANCELADO or LISTO OT gets its fields locked before the task is
        // reported complete.
        int IDEstadoOT = OTHandler.IdEstadoOT();
        if (IDEstadoOT != -1)
        {
            if (IDEstadoOT == (int)estado_ot.CANCELADO || IDEstadoOT == (int)estado_ot.LISTO)
            {
                DesabilitarCampos();
            }
        }

        OTHandler.CompletarTarea();
    }

    public void PopulateClienteEmpresaData()
    {
        EmpresaConsultada = DataManager.Instance.EmpresaConsultada;
        Extranjero.isOn = !Rut.ValidaRut(EmpresaConsultada.rut_empresa);
        Rut_field.SetInput(EmpresaConsultada.rut_empresa);
        NombreRazonSocial_field.SetInput(EmpresaConsultada.razon_social);

        Email_field.SetInput(EmpresaConsultada.contacto.email);

        telefono_principal_field.SetInput(EmpresaConsultada.contacto.telefono_principal);

        calle_field.SetInput(EmpresaConsultada.direccion.direccion);
        comuna_field.SetInput(EmpresaConsultada.direccion.comuna);
        ciudad_field.SetInput(EmpresaConsultada.direccion.ciudad);
        cerrarDropdowns();
        // Unlike the person path, the company path does not lock fields for a closed OT and leaves
        // the secondary phone field unchanged.
        ClienteActual.TipoCliente = (int)tipo_cliente.Empresa;
        OTHandler.CompletarTarea();
    }

    /// <summary>
    /// Clears every field listed in Campos and the consultation message. It does not touch
    /// ClienteActual or the foreign flag; LimpiarCliente resets those.
    /// </summary>
    public void LimpiarFormulario()
    {
        foreach (Campo campo in Campos) {
            campo.LimpiarInput();
        }
        Output_Text.text = "";
        cerrarDropdowns();
    }

    /// <summary>
    /// Returns false if the type, RUT, name or main phone fail, yet still copies each passing value
    /// into ClienteActual. Email and address are copied without any check.
    /// </summary>
    public bool ValidarCliente()
    {
        bool ClienteValido = true;
        warning = "Revisar los siguientes valores : ";
        string rut = Rut_field.GetInput();
        string nombreRazonSocial = NombreRazonSocial_field.GetInput();
        string calle = calle_field.GetInput();
        string comuna = comuna_field.GetInput();
        string ciudad = ciudad_field.GetInput();
        string telefono_principal = telefono_principal_field.GetInput();
        string telefono_secundario = telefono_secundario_field.GetInput();
        string email = Email_field.GetInput();

        // A type of 0 means the dropdown sits at an index other than 0 or 1.
        if (ConsultarTipoCliente() != 0) {
            ClienteActual.TipoCliente = ConsultarTipoCliente();
        } else {
            warning += " Debe selecionar tipo de cliente,";
            ClienteValido = false;
        }

        if (rut == "") {
            warning += " Rut no puede ser vacío,";
            ClienteValido = false;
        } else if (!dniExtranjero && !Rut.ValidaRut(rut)) {
            warning += " Rut no válido,";
            ClienteValido = false;
        } else {
            ClienteActual.RutCliente = rut;
        }

        if (nombreRazonSocial != "") {
            ClienteActual.NombreCliente = nombreRazonSocial;
        } else {
            warning += " Nombre completo,";
            ClienteValido = false;
        }

        // The number must pass the field's CheckNumber. On failure, the branch only explains the
        // likely cause: fewer than 8 characters, a missing leading '+', or non-digits after it.
        if (telefono_principal != "" && telefono_principal_field.CheckNumber(telefono_principal)) {
            ClienteActual.TelefonoCliente = telefono_principal;
        } else {
            if (telefono_principal.Length < 8) {
                warning += " Telefono principal debe tener al menos 10 digitos despues del '+',";
            }
            if (telefono_principal.StartsWith("+") && telefono_principal.Length > 1) {
                if (!NumericValidator.IsNumeric(telefono_principal.Substring(1))) {
                    warning += " Telefono principal solo debe tener números despues del '+',";
                }
            } else {
                warning += " Telefono principal debe incluir simbolo '+',";
            }

            ClienteValido = false;
        }

        // The secondary phone gets the same checks as the main phone, but failures here only add
        // text to the warning and never set ClienteValido to false. An empty secondary phone
        // therefore still lets validation pass.
        if (telefono_secundario != "" && telefono_secundario_field.CheckNumber(telefono_secundario)) {
            ClienteActual.TelefonoSecundarioCliente = telefono_secundario;
        } else {
            if (telefono_secundario.Length < 8) {
                warning += " Telefono secundario debe tener al menos 10 digitos despues del '+',";
            }
            if (telefono_secundario.StartsWith("+") && telefono_secundario.Length > 1) {
                if (!NumericValidator.IsNumeric(telefono_secundario.Substring(1))) {
                    warning += " Telefono secundario solo debe tener números despues del '+',";
                }
            } else {
                warning += " Telefono secundario debe incluir simbolo '+',";
            }
        }

        ClienteActual.EmailCliente = email;
        ClienteActual.DireccionCliente = calle;
        ClienteActual.ComunaCliente = comuna;
        ClienteActual.CiudadCliente = ciudad;

        return ClienteValido;
    }

    /// <summary>
    /// Resets all client state: a fresh ClienteActual, the foreign flag and toggle turned off, and
    /// the RUT and all listed fields cleared.
    /// </summary>
    public void LimpiarCliente()
    {
        ClienteActual = new ClienteGenerico();
        dniExtranjero = false;
        Extranjero.isOn = dniExtranjero;
        Rut_field.LimpiarInput();
        LimpiarFormulario();
    }

    public ClienteGenerico GetCliente()
    {
        if (ValidarCliente()) { 
            return ClienteActual;
        } else {
            // Each warning entry ends with a comma, so the last character is swapped for a period:
            // '... Rut no válido,' becomes '... Rut no válido.'.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
            return null;
        }
    }

    /// <summary>
    /// Maps dropdown index 0 to Particular and 1 to Empresa. Any other index gives 0, which
    /// ValidarCliente reports as no type selected.
    /// </summary>
    public int ConsultarTipoCliente()
    {
        if (TipoCliente.value == 0) {
            return (int)tipo_cliente.Particular;
        } else if (TipoCliente.value == 1) {
            return (int)tipo_cliente.Empresa;
        } else {
            return 0;
        }
    }

    /// <summary>
    /// Uses the same mapping as ConsultarTipoCliente, but writes the result into ClienteActual and
    /// leaves it unchanged for other indices.
    /// </summary>
    public void AsignarTipoCliente()
    {
        if (TipoCliente.value == 0) {
            ClienteActual.TipoCliente = (int)tipo_cliente.Particular;
        } else if (TipoCliente.value == 1) {
            ClienteActual.TipoCliente = (int)tipo_cliente.Empresa;
        } 
    }

    /// <summary>
    /// Locks the listed fields plus the RUT, the foreign toggle, and the search button and type
    /// dropdown of consultarCliente. HabilitarCampos re-enables exactly this set.
    /// </summary>
    public void DesabilitarCampos()
    {
        foreach (var campo in Campos) {
            campo.SetInteractable(false);
        }
        Rut_field.SetInteractable(false);
        Extranjero.interactable = false;
        consultarCliente.BotonConsulta.interactable = false;
        consultarCliente.TipoCliente.interactable = false;
    }

    public void HabilitarCampos()
    {
        foreach (var campo in Campos) {
            campo.SetInteractable(true);
        }
        Extranjero.interactable = true;
        Rut_field.SetInteractable(true);
        consultarCliente.BotonConsulta.interactable = true;
        consultarCliente.TipoCliente.interactable = true;
    }

    public void RespuestaConsulta(string mensaje)
    {
        Output_Text.text = mensaje;
    }
}

/// <summary>
/// A plain carrier for the client data collected by ClienteOTHandler. RUT, name and main phone
/// start as empty strings, and the other text properties stay null until assigned.
/// </summary>
public class ClienteGenerico
{
    public int? IdCliente { get; set; } // Nullable if cliente might not exist yet
    public string RutCliente { get; set; } = string.Empty;
    public string NombreCliente { get; set; } = string.Empty;
    public string TelefonoCliente { get; set; } = string.Empty;
    public int TipoCliente { get; set; }
    public string DireccionCliente { get; set; }
    public string ComunaCliente { get; set; }
    public string CiudadCliente { get; set; }
    public string TelefonoSecundarioCliente { get; set; }
    public string EmailCliente { get; set; }
}
