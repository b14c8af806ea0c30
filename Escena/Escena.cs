// El arranque: hace la parte de Unity que la escena haría (crea los objetos, llena sus referencias, agrega los listeners y corre frames).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using TMPro;

/// <summary>
/// Session settings that Program deserializes from escena.json. Iniciar uses the two ids to pick
/// the current branch and collaborator from the lists loaded from the API, so both default to 1
/// when the JSON omits them.
/// </summary>
public class Sesion
{
    public int idSucursal = 1;
    public int idColaborador = 1;
    /// <summary>
    /// Passed to Api.ConsultarDatosEmpresa in Iniciar; whatever that lookup leaves in
    /// Datos.EmpresaConsultada becomes Datos.CasaMatriz.
    /// </summary>
    public string rutCasaMatriz = "";
    /// <summary>
    /// When null or empty, Iniciar leaves ApiController's DEFAULT_API as it is; otherwise Iniciar
    /// overwrites that private field with this value.
    /// </summary>
    public string urlApi;
}

/// <summary>
/// Builds the application's object tree, component references and event listeners in code, then
/// starts it. The public fields expose each built component, so callers such as Program can open
/// screens or inspect state.
/// </summary>
public class Escena
{
    /// <summary>
    /// Event assets keyed by name. Evento creates each one on first request, so a raiser and a
    /// listener that use the same name share one instance.
    /// </summary>
    public readonly Dictionary<string, ScriptableObject> Eventos = new Dictionary<string, ScriptableObject>();
    /// <summary>
    /// Texts raised on the Modal event, oldest first; Iniciar clears it right before raising
    /// LoginSuccessful.
    /// </summary>
    public readonly List<string> Mensajes = new List<string>();
    /// <summary>
    /// Top-level screens made by Pantalla; Abrir climbs to one of these and hides the rest.
    /// </summary>
    public readonly List<GameObject> Pantallas = new List<GameObject>();
    /// <summary>
    /// Every component added through Agregar, in creation order, including row templates; Enlazar
    /// takes the first one of a matching type.
    /// </summary>
    readonly List<Component> componentes = new List<Component>();
    /// <summary>
    /// Both containers start inactive. raiz is switched on only in Iniciar, while prefabs stays off
    /// so the row templates under it never become active.
    /// </summary>
    GameObject raiz, prefabs;
    /// <summary>
    /// Set by the ConsultarRut listener and cleared by the next RespuestaConsultaCliente response,
    /// which redraws the client list only while it is set.
    /// </summary>
    bool busquedaPorRut;

    public ApiController Api;
    public DataManager Datos;
    public GameObject Carga;
    public ClientesHandler Clientes;
    public ConsultarRutCliente ConsultaRut;
    public VistaDatosCliente DatosCliente;
    public ColaboradoresHandler Colaboradores;
    public ProductosHandler Productos;
    public ClasificacionesHandler Clasificaciones;
    public ProveedoresHandler Proveedores;
    public MoverStock Mover;
    public FacturaHandler Factura;
    public ConsultarCliente FacturaConsulta;
    public NegocioFacturaHandler Negocio;
    public FacturasNegocioHandler FacturasNegocio;
    public StockNegocioHandler StockNegocio;
    public VistaServicio Servicio;
    public POSProductosHandler PosProductos;
    public POSServiciosHandler PosServicios;
    public PosHandler Pos;
    public VoucherHandler Vouchers;
    public ConsultarCliente VoucherConsulta;
    public VistaDettalleProducto Detalle;
    public VistaDocumento Documento;
    public ConsultarCliente DocumentoConsulta;
    public CotizacionesHandler Cotizaciones;
    public PagoHandler Pago;
    public VistaImpresionDocumento Impresion;
    public ReporteDelDia ReporteDia;
    public ReporteDelMes ReporteMes;
    public ReporteDelMesCaja ReporteMesCaja;
    public ClienteOTHandler ClienteOT;
    public OTHandler OT;
    public ConsultarCliente OTConsulta;
    public VistaSupervisor Supervisor;
    public Configuracion Config;
    public Desabiltiadora BotonAdministracion;
    public ConfirmationModal Confirmacion;

    /// <summary>
    /// Dropdown texts keyed by field name. Completar adds them to a TMP_Dropdown field with the
    /// same name only while it has no options; for example, a field named TipoPago gets six
    /// entries.
    /// </summary>
    static readonly Dictionary<string, string[]> opciones = new Dictionary<string, string[]>
    {
        { "TipoCliente", new[] { "Particular", "Empresa" } },
        { "TipoDocumento", new[] { "Boleta", "Factura" } },
        { "TipoPago", new[] { "Efectivo", "Tarjeta de Débito", "Tarjeta de Crédito", "Transferencia Bancaria", "Cheque", "Cuenta Corriente" } },
        { "TipoDTE", new[] { "Afecta", "Exenta" } },
        { "resolucionDropdown", new[] { "1280x720", "1366x768", "1920x1080", "3840x2160" } },
    };

    /// <summary>
    /// Armar must finish before Iniciar, because Iniciar activates the root and raises events,
    /// which needs every component, reference and listener to be in place.
    /// </summary>
    public static Escena Construir(Sesion sesion)
    {
        Escena e = new Escena();
        e.Armar();
        e.Iniciar(sesion);
        return e;
    }

    void Armar()
    {
        // The root stays inactive while Armar builds, so per Unity the added components' Awake and
        // OnEnable wait until Iniciar activates it, when all references are already filled.
        raiz = new GameObject("Escena");
        raiz.SetActive(false);
        prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);

        GameObject sistema = Objeto("Sistema", raiz);
        Datos = Agregar<DataManager>(sistema);
        Api = Agregar<ApiController>(sistema);
        Api.DataManager = Datos;
        // Sets ApiController's private useLocalAPI by reflection. The name must match the field
        // exactly, because GetField returns null for an unknown name and SetValue then throws a
        // NullReferenceException.
        typeof(ApiController).GetField("useLocalAPI", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Api, true);
        Carga = Objeto("PantallaDeCarga", raiz);
        // The loading screen starts hidden; the OnCargaScreen and OffCargaScreen listeners show
        // and hide it.
        Carga.SetActive(false);
        Confirmacion = Agregar<ConfirmationModal>(Objeto("ConfirmationModal", raiz));

        GameObject menu = Objeto("Menu", raiz);
        BotonAdministracion = Agregar<Desabiltiadora>(Objeto("BotonAdministracion", menu));
        // The administration button gets one allowed role, a runtime SOCargo whose Cargo is
        // "Administrador". Its VerificarCredenciales runs on LoginSuccessful, which Iniciar raises
        // after setting Datos.Credenciales.
        SOCargo administrador = ScriptableObject.CreateInstance<SOCargo>();
        administrador.Cargo = "Administrador";
        BotonAdministracion.cargosPermitidos = new[] { administrador };

        Clientes = Agregar<ClientesHandler>(Pantalla("Clientes"));
        // The RUT lookup of the Clientes screen shares that screen's GameObject, so
        // Abrir(ConsultaRut) shows the Clientes screen.
        ConsultaRut = Agregar<ConsultarRutCliente>(Clientes.gameObject);
        DatosCliente = Agregar<VistaDatosCliente>(Objeto("DatosCliente", Clientes.gameObject));
        Colaboradores = Agregar<ColaboradoresHandler>(Pantalla("Colaboradores"));
        Productos = Agregar<ProductosHandler>(Pantalla("Productos"));
        Clasificaciones = Agregar<ClasificacionesHandler>(Pantalla("Clasificaciones"));
        Proveedores = Agregar<ProveedoresHandler>(Pantalla("Proveedores"));
        Mover = Agregar<MoverStock>(Pantalla("MoverStock"));
        Factura = Agregar<FacturaHandler>(Pantalla("FacturaCompra"));
        FacturaConsulta = Agregar<ConsultarCliente>(Objeto("ConsultarEmisor", Factura.gameObject));
        // defaultEmpresa is set on this lookup only; the other three ConsultarCliente instances
        // keep their own value.
        FacturaConsulta.defaultEmpresa = true;
        Negocio = Agregar<NegocioFacturaHandler>(Pantalla("NegocioFactura"));
        // Historial de costos: panel de Productos, oye la fila elegida del catálogo
        FacturasNegocio = Agregar<FacturasNegocioHandler>(Objeto("FacturasNegocio", Productos.gameObject));
        // StockNegocio lives on the same object as FacturasNegocio, inside the Productos screen.
        StockNegocio = Agregar<StockNegocioHandler>(FacturasNegocio.gameObject);
        Servicio = Agregar<VistaServicio>(Pantalla("Servicio"));

        GameObject pos = Pantalla("POS");
        Pos = Agregar<PosHandler>(pos);
        PosProductos = Agregar<POSProductosHandler>(Objeto("Productos", pos));
        PosServicios = Agregar<POSServiciosHandler>(Objeto("Servicios", pos));
        Vouchers = Agregar<VoucherHandler>(Objeto("Vouchers", pos));
        VoucherConsulta = Agregar<ConsultarCliente>(Objeto("ConsultarReceptor", Vouchers.gameObject));
        // POS sub-panels made with activo false start hidden. Listeners in Conectar turn Detalle,
        // Pago and Impresion on, and they turn Documento off after a successful save.
        Detalle = Agregar<VistaDettalleProducto>(Objeto("DetalleProducto", pos, false));
        Documento = Agregar<VistaDocumento>(Objeto("Documento", pos, false));
        DocumentoConsulta = Agregar<ConsultarCliente>(Objeto("ConsultarReceptor", Documento.gameObject));
        Cotizaciones = Agregar<CotizacionesHandler>(Objeto("Cotizaciones", pos, false));
        Pago = Agregar<PagoHandler>(Objeto("Pago", pos, false));
        Impresion = Agregar<VistaImpresionDocumento>(Objeto("Impresion", pos, false));

        ReporteDia = Agregar<ReporteDelDia>(Pantalla("ReporteDia"));
        ReporteMes = Agregar<ReporteDelMes>(Pantalla("ReporteMes"));
        ReporteMesCaja = Agregar<ReporteDelMesCaja>(Pantalla("ReporteMesCaja"));

        GameObject ot = Pantalla("OrdenDeTrabajo");
        OT = Agregar<OTHandler>(ot);
        ClienteOT = Agregar<ClienteOTHandler>(Objeto("Cliente", ot));
        // No new component here: OTConsulta is the ConsultarCliente already held in
        // ClienteOT.consultarCliente, which Completar fills with a child piece when that field
        // starts empty.
        OTConsulta = ClienteOT.consultarCliente;
        Supervisor = Agregar<VistaSupervisor>(Objeto("Supervisor", ot));
        Config = Agregar<Configuracion>(Pantalla("Configuracion"));
        // Cada búsqueda de RUT usa el tipo de cliente, el campo RUT y el botón de su formulario.
        UnirConsulta(FacturaConsulta, Factura, Factura.ConsutlarRutBoton);
        // For the voucher and document forms, the button passed is the lookup's own BotonConsulta,
        // so only the dropdown and the RUT field change. For the invoice and OT forms, the form's
        // own button replaces it.
        UnirConsulta(VoucherConsulta, Vouchers, VoucherConsulta.BotonConsulta);
        UnirConsulta(DocumentoConsulta, Documento, DocumentoConsulta.BotonConsulta);
        UnirConsulta(OTConsulta, ClienteOT, ClienteOT.BuscarRut);

        // Iterates a copy because Enlazar can create row templates through Agregar, which appends
        // to componentes, and changing a List during foreach throws InvalidOperationException.
        // Linking runs only now so that every scene component exists to be found.
        foreach (Component c in componentes.ToArray())
        {
            Enlazar(c);
        }
        // The pay button starts hidden, and the PagoExitoso listener on Vouchers hides it again.
        Vouchers.BotonIngresarPago.SetActive(false);
        // Runs after linking, which creates filaVoucher's template. When that field starts empty,
        // Completar gives SeleccionarVoucher the event of the same name, which
        // Vouchers.CargarVoucher listens to. This line replaces it with SeleccionarCotizacion,
        // which Cotizaciones.CargarCotizacion listens to.
        Cotizaciones.filaVoucher.SeleccionarVoucher = Evento<GameEventIntSO>("SeleccionarCotizacion");
        // Listeners are wired last so that Entrada and the reflection reads in Conectar see the
        // fields that Completar and UnirConsulta have already set.
        Conectar(sistema, menu, pos);
    }

    // Los listeners que la escena tiene: evento -> método público.
    void Conectar(GameObject sistema, GameObject menu, GameObject pos)
    {
        // Each Modal text is kept in Mensajes, read back through UltimoMensaje, and echoed to the
        // console.
        Escuchar(sistema, "Modal", (string m) => { Mensajes.Add(m); Console.WriteLine("[Modal] " + m); });
        Escuchar(sistema, "OnCargaScreen", () => Carga.SetActive(true));
        Escuchar(sistema, "OffCargaScreen", () => Carga.SetActive(false));
        // Marks the next RespuestaConsultaCliente as coming from a RUT search before the request
        // goes out.
        Escuchar(sistema, "ConsultarRut", (string rut) => { busquedaPorRut = true; Api.ConsultarCliente(rut); });
        Escuchar(sistema, "ConsultarRutPersona", (string rut) => Api.ConsultarRutPersona(rut));
        Escuchar(sistema, "ConsultarRutEmpresa", (string rut) => Api.ConsultarDatosEmpresa(rut));
        Escuchar(sistema, "SeleccionarVenta", (int id) => Api.ObtenerPagoPorIdDocumento(id));
        Escuchar(sistema, "TipoServicioModificacionOAltaExitoso", Api.ObtenerTiposServicio);
        Escuchar(menu, "LoginSuccessful", BotonAdministracion.VerificarCredenciales);

        Escuchar(Clientes, "ListaClientesRecibida", Clientes.ListarClientes);
        Escuchar(Clientes, "RespuestaConsultaCliente", ConsultaRut.RespuestaConsulta);
        // La lista se redibuja solo con la respuesta de la búsqueda por RUT, no con las de "ver más".
        Escuchar(Clientes, "RespuestaConsultaCliente", (string m) => { if (busquedaPorRut) Clientes.ListarCliente(); busquedaPorRut = false; });
        Escuchar(Clientes, "RespuestaConsultaClientes", Clientes.RespuestaConsulta);
        Escuchar(Clientes, "AltaClientesExitosa", Clientes.SolicitarListaCliente);
        Escuchar(Clientes, "VerMasCliente", Clientes.ConsutlarMasDatosCliente);
        Escuchar(DatosCliente, "RespuestaDatosEmpresa", DatosCliente.PopulateEmpresaData);
        Escuchar(DatosCliente, "RespuestaDatosPersona", DatosCliente.PopulateParticularData);

        Escuchar(Colaboradores, "ListaColaboradoresRecibida", Colaboradores.ListarColaboradores);
        // Each Escuchar adds its own listener component, so one event can drive several screens;
        // here both collaborator views refresh from the same list.
        Escuchar(Supervisor, "ListaColaboradoresRecibida", Supervisor.ColaboradoresHabilitados);

        Escuchar(sistema, "ListaProductosRecibida", Productos.ActualizarListaProductos);
        Escuchar(Productos, "ListaCategoriasRecibida", Productos.ActualizarDropdowns);
        Escuchar(Productos, "DocumentosRecibidos", Productos.FiltrarBusquedaDeProductoPorDocumentosEncontrados);
        // Productos and FacturasNegocio both listen to SeleccionarProducto. Evento keeps one
        // instance per name, so both listeners must use the int form or the cast in Evento fails.
        Escuchar(Productos, "SeleccionarProducto", (int id) => Api.ObtenerUltimoStockPorProducto(id));
        Escuchar(Clasificaciones, "ListaCategoriasRecibida", Clasificaciones.ListarCategorias);
        Escuchar(Clasificaciones, "ListaMarcasRecibida", Clasificaciones.ListarMarcas);
        Escuchar(Clasificaciones, "CategoriaModificacionOAltaExitoso", Clasificaciones.RecargarCategorias);
        Escuchar(Clasificaciones, "SubcategoriaModificacionOAltaExitoso", Clasificaciones.RecargarCategorias);
        Escuchar(Proveedores, "ListaProveedoresRecibida", Proveedores.ListarProveedores);
        Escuchar(Proveedores, "SeleccionarProveedor", Proveedores.ConsultarMasDatosProveedor);
        Escuchar(Mover, "ListaStockGlobalRecibida", Mover.FormularioModificarStock);
        Escuchar(Mover.DocumentoOrigen, "StockModificacionOAltaExitoso", Mover.ActualizarDocumentoConStockTrasladado);

        Escuchar(Factura, "PersonaConsultadaRecibida", Factura.PopulateClientePersonaData);
        Escuchar(Factura, "RespuestaDatosEmpresa", Factura.PopulateClienteEmpresaData);
        Escuchar(Factura, "RespuestaConsultaPersona", FacturaConsulta.RespuestaConsulta);
        Escuchar(Factura, "RespuestaConsultaCliente", FacturaConsulta.RespuestaConsulta);
        Escuchar(Factura, "FacturaCompraAltaExitosa", Factura.PopulateFacturaDocumentoConsultado);
        Escuchar(Factura, "StockDocumentoModificacionOAltaExitoso", Factura.PopulateFacturaDocumentoConsultado);
        Escuchar(Factura, "SeleccionarDocumentoFactura", Factura.PopulateFacturaSeleccionada);
        // Opens the invoice screen, hiding every other screen, before filling it with the chosen
        // invoice.
        Escuchar(FacturasNegocio, "VerDescuento", (int id) => { Abrir(Factura); Factura.PopulateFacturaSeleccionada(id); });
        Escuchar(Negocio, "NegociosConsultadosRecibido", Negocio.NegociosRecibidos);
        // Hides the invoice loading panel before listing the received invoices.
        Escuchar(FacturasNegocio, "FacturasPorProductoYSucursalRecibidas", () => { FacturasNegocio.PanelCargaFactura.SetActive(false); FacturasNegocio.ListarFacturas(); });
        Escuchar(FacturasNegocio, "SeleccionarProducto", FacturasNegocio.SolicitarFacturas);
        Escuchar(FacturasNegocio, "StockPorProductoRecibido", FacturasNegocio.UpdateValorTotalStock);

        Escuchar(Servicio, "DescuentosServiciosParticularRecibidos", Servicio.ListarDescuentos);
        Escuchar(Servicio, "DescuentoBajaExitosa", Servicio.SolicitarDescuentos);
        Escuchar(Servicio, "QuitarDescuento", Servicio.DarBajaDescuento);
        Escuchar(Servicio, "TiposServiciosRecibidos", Servicio.PopulateDropdownTipoServico);
        // Opens the service screen before loading the chosen service into its form; the listener
        // hangs on the Sistema object rather than on the screen.
        Escuchar(sistema, "SeleccionarServicio", (int id) => { Abrir(Servicio); Servicio.FormularioModificarServicio(id); });

        Escuchar(PosProductos, "ListaProductosVentaRecibida", PosProductos.ActualizarListaProductos);
        Escuchar(PosProductos, "ListaCategoriasRecibida", PosProductos.ActualizarDropdowns);
        // Detalle starts inactive, so it is switched on before PopularDatos fills it.
        Escuchar(PosProductos, "VerDetalleProducto", (int id) => { Detalle.gameObject.SetActive(true); Detalle.PopularDatos(id); });
        Escuchar(PosServicios, "ServiciosRecibidos", PosServicios.ActualizarListaServicios);
        Escuchar(PosServicios, "TiposServiciosRecibidos", PosServicios.ActualizarDropdowns);
        Escuchar(pos, "AgregarProductoACarro", Pos.AgregarProductoACarro);
        Escuchar(pos, "AgregarServicioACarro", Pos.AgregarServicioACarro);
        Escuchar(PosProductos, "ReservaDeStockRecibida", PosProductos.SolicitarListaProductos);
        Escuchar(Detalle, "StockPorProductoRecibido", () => { Detalle.PanelCargaStock.SetActive(false); Detalle.ListarStock(); });

        Escuchar(Vouchers, "ListaCajasRecibida", Vouchers.UpdateCajaActual);
        Escuchar(Vouchers, "DocumentosRecibidos", Vouchers.ActualizarListaVoucher);
        Escuchar(Vouchers, "SeleccionarVoucher", Vouchers.CargarVoucher);
        Escuchar(Vouchers, "PersonaConsultadaRecibida", Vouchers.PopulateClientePersonaData);
        Escuchar(Vouchers, "RespuestaDatosEmpresa", Vouchers.PopulateClienteEmpresaData);
        Escuchar(Vouchers, "RespuestaConsultaPersona", VoucherConsulta.RespuestaConsulta);
        Escuchar(Vouchers, "RespuestaConsultaCliente", VoucherConsulta.RespuestaConsulta);
        // PagoExitoso also drives the Pago panel's listener. One payment therefore resets the
        // voucher form and hides the pay button while Pago switches to the print view.
        Escuchar(Vouchers, "PagoExitoso", () => { Vouchers.VaciarVoucher(); Vouchers.SolicitarVouchersDia(); Vouchers.BotonIngresarPago.SetActive(false); });
        // This listener sits on the pay button's own GameObject. Documento's listener for the same
        // event refreshes the vouchers and closes its panel.
        Escuchar(Vouchers.BotonIngresarPago, "DocumentoModificacionOAltaExitoso", () => { Pago.gameObject.SetActive(true); Pago.FormularioDePago(); });

        Escuchar(Documento, "PersonaConsultadaRecibida", Documento.PopulateClientePersonaData);
        Escuchar(Documento, "RespuestaDatosEmpresa", Documento.PopulateClienteEmpresaData);
        Escuchar(Documento, "RespuestaConsultaPersona", DocumentoConsulta.RespuestaConsulta);
        Escuchar(Documento, "RespuestaConsultaCliente", DocumentoConsulta.RespuestaConsulta);
        Escuchar(Documento, "DocumentoModificacionOAltaExitoso", () => { Vouchers.SolicitarVouchersDia(); Documento.gameObject.SetActive(false); });
        Escuchar(Cotizaciones, "CotizacionesRecibidas", Cotizaciones.ActualizarListaCotizaciones);
        Escuchar(Cotizaciones, "SeleccionarCotizacion", Cotizaciones.CargarCotizacion);
        // Closes payment and opens the print view; LimpiarTotales runs before Pago is hidden, and
        // PopulateDocument runs after Impresion is active.
        Escuchar(Pago, "PagoExitoso", () => { Pago.LimpiarTotales(); Pago.gameObject.SetActive(false); Impresion.gameObject.SetActive(true); Impresion.PopulateDocument(); });

        Escuchar(ReporteDia, "ListaRecaudacionDiariaRecibida", ReporteDia.ActualizarListaVentas);
        Escuchar(ReporteDia, "RetirosDiariosRecibidos", ReporteDia.SumarTotalEnRetiros);
        // Event names are matched by the dictionary's default case-sensitive comparison, so this
        // lowercase-initial name must be raised with exactly the same spelling.
        Escuchar(ReporteMes, "listaRecaudacionesDelMesRecibida", ReporteMes.ActualizarListaVentas);
        Escuchar(ReporteMes, "RetirosMensualesRecibidos", ReporteMes.SumarTotalEnRetiros);
        Escuchar(ReporteMesCaja, "listaRecaudacionesDelMesRecibida", ReporteMesCaja.ActualizarListaVentas);
        Escuchar(ReporteMesCaja, "RetirosMensualesRecibidos", ReporteMesCaja.SumarTotalEnRetiros);

        Escuchar(ClienteOT, "PersonaConsultadaRecibida", ClienteOT.PopulateClientePersonaData);
        Escuchar(ClienteOT, "RespuestaDatosEmpresa", ClienteOT.PopulateClienteEmpresaData);
        // Unlike the other forms, both lookup responses go to ClienteOT.RespuestaConsulta rather
        // than to OTConsulta.
        Escuchar(ClienteOT, "RespuestaConsultaPersona", ClienteOT.RespuestaConsulta);
        Escuchar(ClienteOT, "RespuestaConsultaCliente", ClienteOT.RespuestaConsulta);
        Escuchar(OT, "ActualizarSupervisor", OT.ActualizarSupervisor);

        // Entradas que la escena conecta a sus métodos (campos RUT, toggles de extranjero, fechas).
        // El valor se guarda antes de que CheckRut lo formatee: así queda el RUT formateado del cambio anidado.
        Entrada(ConsultaRut, "Contenido", ConsultaRut.AssingStringValue, ConsultaRut.CheckRut);
        ConsultaRut.BotonConsulta.onClick.AddListener(ConsultaRut.ConsultarRutIngresado);
        // UnirConsulta has already replaced Contenido with the form's RUT field, so these value
        // listeners land on that form field rather than on the lookup's original input.
        foreach (ConsultarCliente c in new[] { FacturaConsulta, VoucherConsulta, DocumentoConsulta, OTConsulta })
        {
            Entrada(c, "Contenido", c.AssingStringValue, c.CheckRut);
            c.BotonConsulta.onClick.AddListener(c.ConsultarRutIngresado);
        }
        // The foreigner toggle feeds both the form and its lookup, so both learn the same state.
        Vouchers.Extranjero.onValueChanged.AddListener(Vouchers.EsExtranjero);
        Vouchers.Extranjero.onValueChanged.AddListener(VoucherConsulta.EsExtranjero);
        ClienteOT.Extranjero.onValueChanged.AddListener(ClienteOT.EsExtranjero);
        ClienteOT.Extranjero.onValueChanged.AddListener(OTConsulta.EsExtranjero);
        // Precio y bonificaciones recalculan la bonificación total del servicio.
        foreach (string nombre in new[] { "PrecioNeto_field", "BonificacionValor_field", "BonificacionPorcentaje_field" })
        {
            // Reads by reflection the private Campo fields that Completar filled with child
            // pieces. An unknown name makes GetField return null, and the chain then throws a
            // NullReferenceException.
            Campo campo = (Campo)typeof(VistaServicio).GetField(nombre, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Servicio);
            // The typed text is ignored; every change recomputes the total from the fields
            // themselves.
            campo.inputField.onValueChanged.AddListener(t => Servicio.CalcularBonificacionTotal());
        }
    }

    void Iniciar(Sesion sesion)
    {
        // Per Unity, activating the root is when the components under it first run Awake and
        // OnEnable.
        raiz.SetActive(true);
        if (!string.IsNullOrEmpty(sesion.urlApi))
        {
            // Overwrites the private DEFAULT_API field before any of the requests below is sent.
            typeof(ApiController).GetField("DEFAULT_API", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Api, sesion.urlApi);
        }
        // Iniciar reads Datos.sucursales and Datos.colaboradores right after these calls, so it
        // relies on them having stored their results by then.
        Api.ListarSucursales();
        Api.ListarColaboradores();
        Api.ConsultarDatosEmpresa(sesion.rutCasaMatriz);
        // List.Find returns null when no id matches. sucursalActual then stays null, which Program
        // reports as a failed session.
        Sucursal sucursal = Datos.sucursales.Find(s => s.id == sesion.idSucursal);
        Colaborador colaborador = Datos.colaboradores.Find(c => c.id == sesion.idColaborador);
        Datos.sucursalActual = sucursal;
        // Copies the company that ConsultarDatosEmpresa just looked up for rutCasaMatriz.
        Datos.CasaMatriz = Datos.EmpresaConsultada;
        // Without a matching collaborator, Credenciales is left as it was. With no matching
        // branch, the credentials keep the collaborator's id_sucursal but get a null branch name.
        if (colaborador != null)
        {
            Datos.Credenciales = new CredencialesColaborador
            {
                id = colaborador.id,
                nombre = colaborador.Persona.nombre_completo,
                cargo = colaborador.Cargo.cargo,
                sucursal = sucursal?.Nombre,
                id_sucursal = colaborador.id_sucursal
            };
        }
        // Drops the messages raised during loading, so Mensajes holds only what follows the login.
        Mensajes.Clear();
        // Raising LoginSuccessful runs BotonAdministracion.VerificarCredenciales now that
        // Credenciales is set.
        Evento<GameEventSO>("LoginSuccessful").Raise();
        Api.ObtenerTiposServicio();
        Api.ListarCategorias();
        Api.ListarCargos();
        Api.ListarUbicaciones();
        Api.ListarMarcas();
        Api.ListarOrigenes();
        Api.ListarTodosLosProductos();
        // Runs one engine frame, the same call that Program repeats every 33 ms.
        EngineHost.Frame();
    }

    // Como el menú: muestra una pantalla y oculta las demás.
    public void Abrir(Component pantalla)
    {
        GameObject go = pantalla.gameObject;
        // Climbs parents until it reaches a registered screen; for example, Abrir(Vouchers) climbs
        // from Vouchers to POS. A component outside every screen reaches the root, whose parent is
        // null, and the call throws.
        while (!Pantallas.Contains(go))
        {
            go = go.transform.parent.gameObject;
        }
        foreach (GameObject p in Pantallas)
        {
            if (p != go) p.SetActive(false);
        }
        go.SetActive(true);
        // Also activates the component's own object, which matters for sub-panels created inactive
        // such as Documento; inactive objects between it and the screen are left as they are.
        pantalla.gameObject.SetActive(true);
        EngineHost.Frame();
    }

    /// <summary>
    /// Null when no Modal message has arrived since the last clear.
    /// </summary>
    public string UltimoMensaje => Mensajes.Count == 0 ? null : Mensajes[Mensajes.Count - 1];

    /// <summary>
    /// Creates the event on first use of a name. A later request for that name with a different
    /// event type fails the cast with InvalidCastException.
    /// </summary>
    public T Evento<T>(string nombre) where T : ScriptableObject
    {
        if (!Eventos.TryGetValue(nombre, out ScriptableObject so))
        {
            so = ScriptableObject.CreateInstance<T>();
            so.name = nombre;
            Eventos[nombre] = so;
        }
        return (T)so;
    }

    GameObject Pantalla(string nombre)
    {
        // Screens start inactive and are registered so that Abrir can find and toggle them.
        GameObject go = Objeto(nombre, raiz, false);
        Pantallas.Add(go);
        return go;
    }

    /// <summary>
    /// The object ends with activeSelf equal to activo, but it only runs while all its ancestors
    /// are active too.
    /// </summary>
    static GameObject Objeto(string nombre, GameObject padre, bool activo = true)
    {
        GameObject go = new GameObject(nombre);
        go.SetActive(false);
        go.transform.SetParent(padre.transform);
        go.SetActive(activo);
        return go;
    }

    T Agregar<T>(GameObject go) where T : Component
    {
        return (T)Agregar(go, typeof(T));
    }

    /// <summary>
    /// The component is recorded before Completar runs, so in componentes it comes before the
    /// pieces that Completar adds for it.
    /// </summary>
    Component Agregar(GameObject go, Type tipo)
    {
        Component c = go.AddComponent(tipo);
        componentes.Add(c);
        Completar(c);
        return c;
    }

    /// <summary>
    /// Walks from the concrete type up to, but not including, MonoBehaviour, taking each level's
    /// declared fields once. It yields the public fields and those marked SerializeField, the same
    /// fields the inspector would show.
    /// </summary>
    static IEnumerable<FieldInfo> Campos(Component c)
    {
        for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                if (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                {
                    yield return f;
                }
            }
        }
    }

    /// <summary>
    /// Field types that get a new child object carrying that component when the field is empty.
    /// </summary>
    static readonly Type[] piezas = { typeof(Campo), typeof(DatePicker), typeof(DropdownControllerWithSearch), typeof(CustomDropdownWithScroll), typeof(TabNavigation), typeof(ConsultarCliente) };

    // Lo que el inspector tendría: eventos compartidos por nombre, piezas de UI hijas, opciones de los dropdowns, listas con encabezado.
    void Completar(Component c)
    {
        foreach (FieldInfo f in Campos(c))
        {
            object valor = f.GetValue(c);
            Type t = f.FieldType;
            // Unity's overloaded comparison treats destroyed objects as null. Fields that already
            // hold a live object are never replaced; they only get dropdown options or a header
            // child.
            if (valor is UnityEngine.Object o && o != null)
            {
                if (valor is TMP_Dropdown d && opciones.TryGetValue(f.Name, out string[] textos) && d.options.Count == 0)
                {
                    d.AddOptions(textos.ToList());
                }
                // An empty list container gets a child named Encabezado, so it starts with one
                // child.
                if (t == typeof(Transform) && ((Transform)valor).childCount == 0)
                {
                    Objeto("Encabezado", ((Transform)valor).gameObject);
                }
                continue;
            }
            // Empty fields of a ScriptableObject type whose name starts with GameEvent get the
            // shared event named after the field, so a field named X and a listener for "X" use
            // one instance.
            if (typeof(ScriptableObject).IsAssignableFrom(t) && t.Name.StartsWith("GameEvent"))
            {
                f.SetValue(c, EventoDeTipo(t, f.Name));
            }
            else if (piezas.Contains(t))
            {
                // The child object takes the field's name, and Agregar completes the new piece in
                // turn, so pieces inside pieces are filled recursively.
                f.SetValue(c, Agregar(Objeto(f.Name, c.gameObject), t));
            }
        }
        if (c is DatePicker fecha)
        {
            fecha.usarInputFields = true;
        }
        // Un arreglo de piezas (Campos, Botones, Inputs...) reúne las piezas de ese tipo del mismo componente.
        foreach (FieldInfo arreglo in Campos(c).Where(f => f.FieldType.IsArray && f.GetValue(c) == null).ToList())
        {
            Type e = arreglo.FieldType.GetElementType();
            object[] piezasDelTipo = Campos(c).Where(f => f.FieldType == e).Select(f => f.GetValue(c)).ToArray();
            // A typed array is needed because the field cannot hold an object[]; Array.Copy casts
            // each element into it.
            Array valor = Array.CreateInstance(e, piezasDelTipo.Length);
            Array.Copy(piezasDelTipo, valor, piezasDelTipo.Length);
            arreglo.SetValue(c, valor);
        }
    }

    ScriptableObject EventoDeTipo(Type t, string nombre)
    {
        // Calls the generic Evento with a type known only at run time. GetMethod("Evento") needs
        // that name to stay unique in Escena, or it throws AmbiguousMatchException.
        return (ScriptableObject)typeof(Escena).GetMethod("Evento").MakeGenericMethod(t).Invoke(this, new object[] { nombre });
    }

    // Referencias a otros componentes de la escena, y prefabs de filas.
    void Enlazar(Component c)
    {
        foreach (FieldInfo f in Campos(c))
        {
            Type t = f.FieldType;
            // Only MonoBehaviour-typed fields that are still empty are linked; anything already
            // set, including pieces from Completar, is left alone.
            if (!typeof(MonoBehaviour).IsAssignableFrom(t) || f.GetValue(c) is UnityEngine.Object o && o != null)
            {
                continue;
            }
            // Takes the first component in creation order that fits the field type, skipping the
            // row templates directly under Prefabs.
            Component enEscena = componentes.FirstOrDefault(x => t.IsInstanceOfType(x) && x.transform.parent != prefabs.transform);
            // Types whose name starts with Fila never take a scene component. Each such field gets
            // its own template, even when another field has the same type.
            if (enEscena != null && !t.Name.StartsWith("Fila"))
            {
                f.SetValue(c, enEscena);
            }
            else if (t.Name.StartsWith("Fila") || t == typeof(ElementoDeTexto) || t == typeof(PanelCategoria))
            {
                // The template is created under the inactive Prefabs object and completed by
                // Agregar. It is then linked itself, so its own references resolve too.
                Component prefab = Agregar(Objeto(t.Name, prefabs), t);
                f.SetValue(c, prefab);
                Enlazar(prefab);
            }
        }
    }

    /// <summary>
    /// The Component forms hang the listener on the component's GameObject.
    /// </summary>
    void Escuchar(Component en, string evento, UnityAction r) => Escuchar(en.gameObject, evento, r);
    void Escuchar(Component en, string evento, UnityAction<string> r) => Escuchar(en.gameObject, evento, r);
    void Escuchar(Component en, string evento, UnityAction<int> r) => Escuchar(en.gameObject, evento, r);

    /// <summary>
    /// Each call adds a new listener component, points it at the shared event of that name and adds
    /// the response; the four forms differ only in the listener and event types.
    /// </summary>
    void Escuchar(GameObject en, string evento, UnityAction r)
    {
        GameEventListener l = en.AddComponent<GameEventListener>();
        l.Event = Evento<GameEventSO>(evento);
        l.Response.AddListener(r);
    }

    void Escuchar(GameObject en, string evento, UnityAction<string> r)
    {
        GameEventStringListener l = en.AddComponent<GameEventStringListener>();
        l.Event = Evento<GameEventStringSO>(evento);
        l.Response.AddListener(r);
    }

    void Escuchar(GameObject en, string evento, UnityAction<int> r)
    {
        GameEventIntListener l = en.AddComponent<GameEventIntListener>();
        l.Event = Evento<GameEventIntSO>(evento);
        l.Response.AddListener(r);
    }

    void Escuchar(GameObject en, string evento, UnityAction<int, int> r)
    {
        GameEventIntIntListener l = en.AddComponent<GameEventIntIntListener>();
        l.Event = Evento<GameEventIntIntSO>(evento);
        l.Response.AddListener(r);
    }

    static void UnirConsulta(ConsultarCliente c, Component formulario, UnityEngine.UI.Button boton)
    {
        // Reads the form's public TipoCliente and private Rut_field by name on its runtime type.
        // Each of the four forms must declare both, or GetField returns null and the call throws.
        c.TipoCliente = (TMP_Dropdown)formulario.GetType().GetField("TipoCliente").GetValue(formulario);
        Campo rut = (Campo)formulario.GetType().GetField("Rut_field", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(formulario);
        // Redirects the lookup's private Contenido to the form's RUT input, so the lookup reads
        // what is typed on the form.
        typeof(ConsultarCliente).GetField("Contenido", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(c, rut.inputField);
        c.BotonConsulta = boton;
    }

    static void Entrada(Component c, string campo, UnityAction<string> a, UnityAction<string> b)
    {
        // Looks the field up as public or private. UnityEvent calls listeners in the order they
        // were added, so a runs before b on every change.
        TMP_InputField input = (TMP_InputField)c.GetType().GetField(campo, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(c);
        input.onValueChanged.AddListener(a);
        input.onValueChanged.AddListener(b);
    }
}
