/*
 * Builds the form for a sale voucher (document type 5) or a quote (type 4) and sends it to the
 * API. Each entry method starts a fresh view model and sets its type. It copies the seller, branch
 * and head-office data from DataManager, copies the cart and computes its totals, clears the
 * receptor fields and shows only the matching create button. The receptor fields can be filled
 * from a copied client, a queried person or a queried company. On create,
 * ValidarFormularioDocumento copies the accepted fields into the view model and collects a
 * warning. A valid form goes to ApiController.CrearOModificarDocumento; an invalid one raises the
 * Modal event with the warning.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VistaDocumento : MonoBehaviour
{
    [SerializeField]
    TMP_Text TituloText;

    [SerializeField]
    TMP_Text Output_Text;



    [Header("Textos Emisor")]
    [Space]
    [SerializeField] TMP_Text RutEmisorText;
    [SerializeField] TMP_Text RazonSocialEmisorText;
    [SerializeField] TMP_Text GiroEmisorText;
    [SerializeField] TMP_Text DireccionEmisorText;
    [SerializeField] TMP_Text ComunaEmisorText;
    [SerializeField] TMP_Text CiudadEmisorText;
    [SerializeField] TMP_Text TelefonoEmisorText;
    [SerializeField] TMP_Text EmailEmisorText;


    [Header("Textos Sucursal")]
    [Space]
    [SerializeField] TMP_Text NombreSucursalText;
    [SerializeField] TMP_Text DireccionSucursalText;
    [SerializeField] TMP_Text ComunaSucursalText;
    [SerializeField] TMP_Text CiudadSucursalText;
    [SerializeField] TMP_Text TelefonoSucursalText;
    [SerializeField] TMP_Text EmailSucursalText;


    [Header("Campos Receptor")]
    [Space]

    public TMP_Dropdown TipoCliente;
    [SerializeField] Campo Rut_field;
    [SerializeField] Campo NombreRazonSocial_field;
    [SerializeField] Campo Email_field;
    [SerializeField] Campo telefono_principal_field;
    [SerializeField] Campo calle_field;
    [SerializeField] Campo comuna_field;
    [SerializeField] Campo ciudad_field;
    [SerializeField] CustomDropdownWithScroll CiudadScroll;
    [SerializeField] CustomDropdownWithScroll ComunaScroll;
    [SerializeField] Campo[] Campos;

    [Header("Botones")]
    [Space]
    [SerializeField] GameObject[] Botones;
    [SerializeField] GameObject BotonCrearCotizacion;
    [SerializeField] GameObject BotonCrearVoucher;
    [SerializeField] GameObject PegarDatosDelClienteButton;


    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;

    /// <summary>
    /// Built by ValidarFormularioDocumento and finished by the Generar methods before being shown
    /// in the modal.
    /// </summary>
    string warning;

    /// <summary>
    /// Request model, replaced at the start of each Formulario method and filled step by step by
    /// the Populate, Calcular and Validar methods.
    /// </summary>
    private AltaOModificacionDocumentoViewModel documento = new AltaOModificacionDocumentoViewModel();
    /// <summary>
    /// Totals computed by CalcularTotalesCarro and copied into documento.
    /// </summary>
    private decimal IVA;
    private decimal TOTAL;
    private decimal TOTAL_DESCUENTOS;
    private decimal NETO;

    private Empresa EmpresaConsultada = new Empresa();
    private Persona ParticularConsultado = new Persona();
    private Cliente ClienteGuardado = new Cliente();
    public PosHandler POS;

    /// <summary>
    /// When true, the RUT is only checked for being non-empty. OnEnable resets it to false each
    /// time the view is enabled.
    /// </summary>
    public bool dniExtranjero;

    public void EsExtranjero(bool state)
    {
        dniExtranjero = state;
    }

    private void OnEnable()
    {
        dniExtranjero = false;
        // Changing the client type clears the receptor fields and stores the new type. The
        // listener is removed in OnDisable so it is not added twice.
        TipoCliente.onValueChanged.AddListener(OnTipoClienteChanged);
    }

    private void OnDisable()
    {

        TipoCliente.onValueChanged.RemoveListener(OnTipoClienteChanged);
    }

    private void OnTipoClienteChanged(int value)
    {
        LimpiarFormulario();
        AsignarTipoCliente();
    }

    public void FormularioAltaVoucher()
    {
        TituloText.text = "Voucher de Venta";
        documento = new AltaOModificacionDocumentoViewModel();
        // Type 5 is shown as "VOUCHER DE VENTA" by VistaImpresionDocumento.
        documento.IdTipoDocumento = 5;
        // If DataManager holds a consulted document with an Id, the voucher reuses that Id;
        // otherwise it is sent without one. The quote path never does this.
        if(DataManager.Instance.documentoConsultado.Id != null)
        {
           documento.Id = DataManager.Instance.documentoConsultado.Id; 
        }
        AsignarTipoCliente();
        PopulateEmisorData();
        PopulateCarroData();
        // Clearing comes after the cart and emitter are loaded and only touches the receptor
        // fields, the output text and the dropdowns. Then every button is hidden and the voucher
        // button alone is shown.
        LimpiarFormulario();
        PopulateSucursal();
        PopulateEmisor();
        DesactivarBotones();
        BotonCrearVoucher.SetActive(true);
        HandlePegarButton();
    }

    public void FormularioCotizacion()
    {
        TituloText.text = "COTIZACION";
        documento = new AltaOModificacionDocumentoViewModel();
        documento.IdTipoDocumento = 4;
        AsignarTipoCliente();
        PopulateEmisorData();
        PopulateCarroData();
        LimpiarFormulario();
        PopulateSucursal();
        PopulateEmisor();
        DesactivarBotones();
        BotonCrearCotizacion.SetActive(true);
        HandlePegarButton();

    }

    /// <summary>
    /// The paste button appears only when the copied client's id_rut differs from the empty string.
    /// </summary>
    void HandlePegarButton()
    {
        if (DataManager.Instance.ClienteCopiado.id_rut == string.Empty)
        {
            PegarDatosDelClienteButton.SetActive(false);
        }
        else
        {
            PegarDatosDelClienteButton.SetActive(true);
        }
    }
    /// <summary>
    /// Clears each Campo in Campos and the output text, and closes the city and commune dropdowns.
    /// </summary>
    public void LimpiarFormulario()
    {
        foreach (Campo campo in Campos)
        {
            campo.LimpiarInput();
        }
        Output_Text.text = "";

        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }

    /// <summary>
    /// A copied client fills only RUT, name, email and phone; the address fields keep whatever they
    /// held before.
    /// </summary>
    public void PopulateClienteGuardadoData()
    {
        Debug.Log("PopulateClienteGuardadoData");
        ClienteGuardado = DataManager.Instance.ClienteCopiado;
        Rut_field.SetInput(ClienteGuardado.id_rut);
        NombreRazonSocial_field.SetInput(ClienteGuardado.nombre);
        Email_field.SetInput(ClienteGuardado.email);
        telefono_principal_field.SetInput(ClienteGuardado.telefono_principal);
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();

    }
    /// <summary>
    /// Fills every receptor field, address included, from the person last queried in DataManager.
    /// </summary>
    public void PopulateClientePersonaData()
    {
        
        ParticularConsultado = DataManager.Instance.PersonaConsultada;
        Rut_field.SetInput(ParticularConsultado.rut_persona);
        NombreRazonSocial_field.SetInput(ParticularConsultado.nombre_completo);
        Email_field.SetInput(ParticularConsultado.Contacto.email);
        telefono_principal_field.SetInput(ParticularConsultado.Contacto.telefono_principal);
        calle_field.SetInput(ParticularConsultado.Direccion.direccion);
        comuna_field.SetInput(ParticularConsultado.Direccion.comuna);
        ciudad_field.SetInput(ParticularConsultado.Direccion.ciudad);
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();

    }
    /// <summary>
    /// Same as the person case, using the company's razon_social as the name.
    /// </summary>
    public void PopulateClienteEmpresaData()
    {
        EmpresaConsultada = DataManager.Instance.EmpresaConsultada;
        Rut_field.SetInput(EmpresaConsultada.rut_empresa);
        NombreRazonSocial_field.SetInput(EmpresaConsultada.razon_social);
        Email_field.SetInput(EmpresaConsultada.contacto.email);
        telefono_principal_field.SetInput(EmpresaConsultada.contacto.telefono_principal);
        calle_field.SetInput(EmpresaConsultada.direccion.direccion);
        comuna_field.SetInput(EmpresaConsultada.direccion.comuna);
        ciudad_field.SetInput(EmpresaConsultada.direccion.ciudad);
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }


    public void PopulateSucursal()
    {
        Sucursal s = DataManager.Instance.sucursalActual;
        NombreSucursalText.text = s.Nombre;
        DireccionSucursalText.text = s.Direccion.direccion;
        ComunaSucursalText.text = s.Direccion.comuna;
        CiudadSucursalText.text = s.Direccion.ciudad;
        TelefonoSucursalText.text = s.Contacto.telefono_principal;
        EmailSucursalText.text = s.Contacto.email;
    }

    public void PopulateEmisor()
    {
        Empresa e = DataManager.Instance.CasaMatriz;
        RutEmisorText.text = e.rut_empresa;
        RazonSocialEmisorText.text = e.razon_social;
        GiroEmisorText.text = e.giro;
        DireccionEmisorText.text = e.direccion.direccion;
        ComunaEmisorText.text = e.direccion.comuna;
        CiudadEmisorText.text = e.direccion.ciudad;
        TelefonoEmisorText.text = e.contacto.telefono_principal;
        EmailEmisorText.text = e.contacto.email;
    }




    /// <summary>
    /// Each failed check appends a message ending with a comma and marks the form invalid. Only
    /// accepted RUT, name, phone and email values are written into documento, so an invalid form
    /// can leave older values there.
    /// </summary>
    public bool ValidarFormularioDocumento()
    {
        bool isValid = true;
        warning = "Revisar los siguientes valores : ";
        string RutReceptor = Rut_field.GetInput();
        string NombreReceptor = NombreRazonSocial_field.GetInput();
        string DireccionReceptor = calle_field.GetInput();
        string ComunaReceptor = comuna_field.GetInput();
        string CiudadReceptor = ciudad_field.GetInput();
        string TelefonoReceptor = telefono_principal_field.GetInput();
        string EmailReceptor = Email_field.GetInput();

        // An empty RUT is always rejected. A non-empty one is checked with Rut.ValidaRut unless
        // dniExtranjero is set.
        if (RutReceptor == "")
        {
            warning += " Rut no puede ser vacío,";
            isValid = false;
        }
        else if(!dniExtranjero && !Rut.ValidaRut(RutReceptor))
        {
            warning += " Rut no válido,";
            isValid = false;
        }
        else
        {
            documento.RutReceptor = RutReceptor;

        }

        if (NombreReceptor != "")
        {
            documento.NombreReceptor = NombreReceptor;
        }
        else
        {
            warning += " Nombre completo,";
            isValid = false;
        }

        // The phone is accepted only when it is non-empty and passes CheckNumber. Otherwise the
        // messages explain why: "12345" is shorter than 8 characters and has no '+', so it gets
        // both the length and the '+' message.
        if (TelefonoReceptor != "" && telefono_principal_field.CheckNumber(TelefonoReceptor))
        {
            documento.TelefonoReceptor = TelefonoReceptor;
        }
        else
        {
            if (TelefonoReceptor.Length < 8)
            {
                warning += " Telefono principal debe tener al menos 10 digitos despues del '+',";
            }
            if (TelefonoReceptor.StartsWith("+") && TelefonoReceptor.Length > 1)
            {
                if (!NumericValidator.IsNumeric(TelefonoReceptor.Substring(1)))
                {
                    warning += " Telefono principal solo debe tener números despues del '+',";
                }
            }
            else
            {

                warning += " Telefono principal debe incluir simbolo '+',";
            }
            isValid = false;
        }
        // Email is optional: an empty value is accepted and stored, while a non-empty one must
        // pass EmailValidator.
        if (EmailReceptor == "" || EmailValidator.IsValidEmail(EmailReceptor))
        {
            documento.EmailReceptor = EmailReceptor;
        }
        else
        {
            warning += " Email no válido,";
            isValid = false;
        }

        // The address, commune and city are stored without any check.
        documento.DireccionReceptor = DireccionReceptor;
        documento.ComunaReceptor = ComunaReceptor;
        documento.CiudadReceptor = CiudadReceptor;

        return isValid;
    }

    public void GenerarVoucher()
    {
        if (ValidarFormularioDocumento())
        {
            // When POS has stock changes for the current branch, the stock update is sent before
            // the document request.
            if(POS.GetStock(DataManager.Instance.sucursalActual.id) != null)
            {
                ApiController.Instance.ActualizarStockMultiple(POS.GetStock(DataManager.Instance.sucursalActual.id));
            }
            ApiController.Instance.CrearOModificarDocumento(documento);
        }
        else
        {
            // Drops the last character of the warning, normally the trailing comma, and ends it
            // with a period; "…Rut no válido," becomes "…Rut no válido.".
            warning=warning.Substring(0, warning.Length - 1);
            warning += ".";
            Modal.Raise(warning);
        }

    }
    /// <summary>
    /// Same flow as GenerarVoucher, but with no stock update.
    /// </summary>
    public void GenerarCotizacion()
    {
        if (ValidarFormularioDocumento())
        {
            ApiController.Instance.CrearOModificarDocumento(documento);
        }
        else
        {
            warning=warning.Substring(0, warning.Length - 1);
            warning += ".";
            Modal.Raise(warning);
        }

    }
    /// <summary>
    /// The seller comes from the logged-in credentials and the emitter from DataManager's
    /// CasaMatriz, so the document always names the head office while IdSucursal names the current
    /// branch.
    /// </summary>
    public void PopulateEmisorData()
    {
        documento.IdSucursal = DataManager.Instance.sucursalActual.id;
        documento.IdVendedor = DataManager.Instance.Credenciales.id;
        documento.NombreVendedor = DataManager.Instance.Credenciales.nombre;
        Empresa e = DataManager.Instance.CasaMatriz;
        documento.RutEmisor = e.rut_empresa;
        documento.NombreEmisor = e.razon_social;
        documento.GiroEmisor = e.giro;
        documento.DireccionEmisor = e.direccion.direccion;
        documento.ComunaEmisor = e.direccion.comuna;
        documento.CiudadEmisor = e.direccion.ciudad;
        documento.TelefonoEmisor = e.contacto.telefono_principal;
        documento.EmailEmisor = e.contacto.email;
    }
    public void PopulateCarroData()
    {
        // Takes the current cart as the item list. CalcularTotalesCarro then writes ValorTotal and
        // DescuentoTotal on each item.
        documento.ListaItem = DataManager.Instance.CarroActual;
        CalcularTotalesCarro(documento.ListaItem.Items);
    }

    /// <summary>
    /// Item totals already include 19% VAT. The net amount is the total divided by 1.19 and rounded
    /// to 2 decimals, and VAT is the remainder. For a total of 1000: NETO 840.34, IVA 159.66. For
    /// 11900: NETO 10000.00, IVA 1900.
    /// </summary>
    public void CalcularTotalesCarro(List<Item> _listaActual)
    {
        Debug.Log("CalcularTotalesCarro");
        decimal TOTALLOCAL = 0;
        decimal TOTALDESCUENTOSLOCAL = 0;
        foreach (Item item in _listaActual)
        {
            CalcularValorItem(item);
            TOTALLOCAL += item.ValorTotal;
            // DescuentoTotal has just been set by CalcularValorItem, so .Value has a value here.
            TOTALDESCUENTOSLOCAL += item.DescuentoTotal.Value;
        }
        TOTAL_DESCUENTOS = TOTALDESCUENTOSLOCAL;
        TOTAL = TOTALLOCAL;
        NETO = Math.Round(TOTAL / 1.19M, 2);
        IVA = TOTAL - NETO;
        documento.Neto = NETO;
        documento.Total = TOTAL;
        documento.Iva = IVA;
        documento.TotalDescuentos = TOTAL_DESCUENTOS;
    }

    /// <summary>
    /// A missing unit discount counts as 0. For price 5000, discount 500 and quantity 3:
    /// DescuentoTotal is 1500 and ValorTotal is 13500.
    /// </summary>
    public void CalcularValorItem(Item item)
    {
        decimal precioBruto = item.PrecioUnitario - item.DescuentoUnitario.GetValueOrDefault();
        item.DescuentoTotal = item.DescuentoUnitario.GetValueOrDefault() * item.Cantidad;
        item.ValorTotal = (precioBruto) * item.Cantidad;
    }

    /// <summary>
    /// Dropdown index 0 maps to Particular and 1 to Empresa; any other index leaves IdTipoCliente
    /// unchanged.
    /// </summary>
    public void AsignarTipoCliente()
    {
        if (TipoCliente.value == 0)
        {
            documento.IdTipoCliente = (int)tipo_cliente.Particular;
        }
        else if (TipoCliente.value == 1)
        {
            documento.IdTipoCliente = (int)tipo_cliente.Empresa;
        }

    }
    public void RespuestaConsulta(string mensaje)
    {
        Output_Text.text = mensaje;
    }

    /// <summary>
    /// Hides each non-null entry of Botones; the caller then shows the button it needs.
    /// </summary>
    public void DesactivarBotones()
    {
        foreach (GameObject boton in Botones)
        {
            if (boton != null)
            {
                boton.SetActive(false);
            }
        }
    }
}
