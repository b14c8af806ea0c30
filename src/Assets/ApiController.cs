/*
 * Sends JSON requests to a backend whose base address is picked in Awake, and turns the replies
 * into model objects for the rest of the scene. Each public method starts a coroutine that builds
 * its request with CreateRequestData, waits for it, checks the reply's success flag, converts the
 * objetoGenerico payload and stores it on DataManager.Instance. Most of them then raise a
 * ScriptableObject event so listeners know the data is ready. Errors reported by the server and
 * exceptions thrown while parsing both go to the Modal string event, and OffCargaScreen is raised
 * when a request ends. The shared state is the static Instance, the DEFAULT_API base and the
 * DataManager fields that each reply overwrites, and the Convertir helpers do the JSON-to-list
 * work for the coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;
using Debug = UnityEngine.Debug;

public partial class ApiController : MonoBehaviour
{
    public DataManager DataManager;
    /// <summary>
    /// Awake sets this to the first component that wakes. A later duplicate removes itself, so
    /// other scripts reach the live controller through this static.
    /// </summary>
    public static ApiController Instance;
    
    /// <summary>
    /// Carries all the text the user sees from this class: the server's error field, the fixed
    /// success messages and exception messages from the catch blocks.
    /// </summary>
    public GameEventStringSO Modal;
    /// <summary>
    /// Raised when a request has finished, from a finally block or from both the success and catch
    /// branches. Its listener therefore hears about the end of the request whether the server
    /// accepted it, rejected it or sent something unparseable.
    /// </summary>
    public GameEventSO OffCargaScreen;

    /// <summary>
    /// The GameEventSO fields carry no data, so listeners read the result from DataManager after
    /// the raise. The GameEventStringSO fields send text along with the event.
    /// </summary>
    [Header("Eventos Clientes")]
    [Space]
    public GameEventSO ListaClientesRecibida;
    public GameEventStringSO RespuestaConsultaCliente;
    public GameEventStringSO RespuestaConsultaClientes;
    public GameEventSO RespuestaDatosPersona;
    public GameEventSO RespuestaDatosEmpresa;
    public GameEventSO AltaClientesExitosa;

    [Header("Eventos Sucursales")]
    [Space]
    public GameEventSO ListaSucursalesRecibida;
    public GameEventSO SucursalModificacionOAltaExitoso;
    public GameEventSO ListaCajasRecibida;
    public GameEventSO CajaModificacionOAltaExitoso;
    public GameEventStringSO RespuestaConsultaSucursales;

    [Header("Eventos Cargos")]
    [Space]
    public GameEventSO ListaCargosRecibida;
    public GameEventStringSO RespuestaConsultaCargos;

    [Header("Eventos Persona")]
    [Space]
    public GameEventSO PersonaConsultadaRecibida;
    public GameEventStringSO RespuestaConsultaPersona;

    [Header("Eventos Colaboradores")]
    [Space]
    public GameEventSO ListaColaboradoresRecibida;
    public GameEventSO ColaboradorModificacionOAltaExitoso;
    public GameEventSO AdministradorAutorizado;
    public GameEventSO AdministradorAutorizaRetiro;
    public GameEventSO AdministradorAutorizaDescuentoValor;
    public GameEventSO ServiciosOperadorRecibidos;

    [Header("Eventos Categorías")]
    [Space]
    public GameEventSO ListaCategoriasRecibida;
    public GameEventSO CategoriaModificacionOAltaExitoso;
    public GameEventSO SubcategoriaModificacionOAltaExitoso;

    [Header("Eventos Clasificacion de Productos")]
    [Space]
    public GameEventSO ListaMedidasRecibida;
    public GameEventSO MedidaModificacionOAltaExitoso;
    public GameEventSO ListaOrigenesRecibida;
    public GameEventSO OrigenModificacionOAltaExitoso;
    public GameEventSO ListaMarcasRecibida;
    public GameEventSO MarcaModificacionOAltaExitoso;

    [Header("Eventos Descuentos")]
    [Space]
    public GameEventSO DescuentoCreacionOModificacionExitoso;
    public GameEventSO DescuentoBajaExitosa;    
    public GameEventSO DescuentoServicioCreacionOModificacionExitoso;    
    public GameEventSO DescuentoProductoCreacionOModificacionExitoso;    
    public GameEventSO DescuentosServiciosRecibidos;
    public GameEventSO DescuentosProductosRecibidos;    
    public GameEventSO DescuentosServiciosParticularRecibidos;
    public GameEventSO DescuentosProductosParticularRecibidos;
    public GameEventSO StockDocumentoActualizadoConExito;
    public GameEventSO DescuentoSucursalCreacionExitosa;
    public GameEventSO DescuentosSucursalRecibidos;

    [Header("Eventos Negocio")]
    [Space]
    public GameEventSO NegocioModificacionOAltaExitoso;
    public GameEventSO UltimoNegocioRecibido;
    public GameEventSO HistorialNegocioRecibido;
    public GameEventSO NegociosConsultadosRecibido;
    public GameEventStringSO RespuestaConsultaNegocio;

    [Header("Eventos Stock")]
    [Space]
    public GameEventSO StockModificacionOAltaExitoso;
    public GameEventSO StockPorProductoRecibido;
    public GameEventSO ListaStockGlobalRecibida;
    public GameEventSO StockRotacionRecibido;
    public GameEventSO StockDocumentoModificacionOAltaExitoso;

    [Header("Eventos UbicacionStock")]
    [Space]
    public GameEventSO UbicacionStockModificacionOAltaExitoso;
    public GameEventSO ListaUbicacionesRecibida;

    [Header("Eventos Productos")]
    [Space]
    public GameEventSO ListaProductosRecibida;
    public GameEventSO ProductoModificacionOAltaExitoso;

    [Header("Eventos Productos Venta")]
    [Space]
    public GameEventSO ListaProductosVentaRecibida;

    #region Eventos Plazas
    /// <summary>
    /// These are private but serialized, so they are wired in the Inspector like the public events
    /// while staying out of reach of other scripts.
    /// </summary>
    [Header("Eventos Plazas")]
    [Space]
    [SerializeField] private GameEventSO ListaPlazasRecibida;
    [SerializeField] private GameEventSO PlazaModificacionOAltaExitoso;
    #endregion

    #region Eventos Lista
    [Header("Eventos Lista")]
    [Space]
    [SerializeField] private GameEventSO ListaRecibida;
    [SerializeField] private GameEventSO ListasRecibidas;
    [SerializeField] private GameEventSO ListaItemModificacionOAltaExitoso;

    #endregion

    [Header("Eventos Proveedor")]
    [Space]
    public GameEventSO ListaProveedoresProductoRecibida;
    public GameEventSO ProveedorModificacionOAltaExitoso;
    public GameEventSO ListaProveedoresRecibida;

    [Header("Eventos Servicios")]
    [Space]
    public GameEventSO ServicioModificacionOAltaExitoso;
    public GameEventSO ServiciosRecibidos;
    public GameEventSO TipoServicioModificacionOAltaExitoso;
    public GameEventSO TiposServiciosRecibidos;

    [Header("Eventos Vehiculo")]
    [Space]
    public GameEventSO VehiculoModificacionOAltaExitoso;
    public GameEventSO VehiculoRecibido;
    public GameEventStringSO RespuestaConsultaPatente;

    [Header("Documentos")]
    [Space]
    public GameEventSO DocumentoModificacionOAltaExitoso;
    public GameEventSO CotizacionRecibida;
    public GameEventSO ReservaDeStockRecibida;
    public GameEventSO FacturaCompraAltaExitosa;
    public GameEventSO DocumentosRecibidos;
    public GameEventSO CotizacionesRecibidas;
    public GameEventSO DocumentosFactura7Recibidos;
    public GameEventSO DocumentosFactura8Recibidos;
    public GameEventSO FacturasPorProductoYSucursalRecibidas;
    public GameEventSO DocumentoRecibido;
    public GameEventSO ItemsVendidosRecibidos;
    public GameEventSO VoucherAnulado;

    [Header("Ordenes")]
    [Space]
    public GameEventSO OrdenModificacionOAltaExitoso;
    public GameEventSO OrdenesRecibidas;
    public GameEventSO OperadoresRecibidos;
    public GameEventSO OrdenRecibida;

    [Header("Cargas Masivas")]
    [Space]
    public GameEventStringSO CargaMasivaExitosa;

    [Header("Pagos")]
    [Space]
    public GameEventSO PagoExitoso;
    /// <summary>
    /// Both monthly-totals coroutines raise this event, with or without a caja filter, so a
    /// listener cannot tell which query filled importesDelMesPorDia.
    /// </summary>
    public GameEventSO listaRecaudacionesDelMesRecibida;
    public GameEventSO ListaRecaudacionDiariaRecibida;
    /// <summary>
    /// TraerRetirosAPI raises one of these two events, chosen by its delDia flag.
    /// </summary>
    public GameEventSO RetirosDiariosRecibidos;
    public GameEventSO RetirosMensualesRecibidos;
    public GameEventSO RetiroExitoso;

    [Header("Eventos Login")]
    [Space]
    public GameEventSO LoginSuccessful;

    #region API URIs

    [Header("API URI's")]
    [Space]
    [SerializeField] private bool useLocalAPI;
    /// <summary>
    /// Prefix joined to every route constant. It stays null until Awake runs, and concatenating
    /// null yields only the relative path.
    /// </summary>
    private string DEFAULT_API;
    
    /// <summary>
    /// Routes are relative paths appended to DEFAULT_API. The public ones can also be read by other
    /// scripts.
    /// </summary>
    private const string MODIFICAR_STOCK = "/api/Stock/ModificarStock";

    private const string TRAER_UBICACIONES = "/api/Stock/TraerTodasLasUbicacionesStock";
    
    public const string TRAER_TODOS_LOS_ULTIMOS_STOCK = "/api/Stock/TraerTodosLosUltimosStock";
    
    public const string MOVER_STOCK =  "/api/Stock/MoverStock";
    
    public const string ACTUALIZAR_STOCK_MULTIPLE = "/api/Stock/ActualizarStockMultiple";
    
    public const string MOVER_STOCK_MULTIPLE = "/api/Stock/MoverStockMultiple";
    
    public const string OBTENER_STOCK_POR_PRODUCTO_Y_SUCURSAL = "/api/Stock/ObtenerHistorialStockPorProductoYSucursal";
    
    public const string OBTENER_STOCK_POR_PRODUCTO_Y_SUCURSAL_Y_UBICACION = "/api/Stock/ObtenerHistorialStockPorProductoYSucursalYUbicacion";
    
    private const string LISTAR_TODOS_LOS_PRODUCTOS = "/api/Producto/ListarTodosLosProductos";

    private const string OBTENER_DOCUMENTO = "/api/Documento/ObtenerDocumentoConListaItems";

    private const string UPDATE_STOCK = "/api/Documento/ActualizarStockPorDocumento";

    private const string ASIGNAR_DOCUMENTO_A_ORDEN = "/api/Documento/AsignarDocumentoAOrden";

    private const string GET_ITEMS_VENDIDOS = "/api/Documento/ObtenerItemsVendidos";

    private const string GET_PAGO = "/api/Documento/ObtenerPagoPorIdDocumento";
    private const string OBTENER_DOCUMENTOS_POR_TIPO = "/api/Documento/ObtenerDocumentosPorTipoYSucursal";

    //Obtener Documento por número

    private const string OBTENER_DOCUMENTO_POR_NUMERO = "/api/Documento/ObtenerDocumentosPorNumero";

    //Proveedores

    private const string POST_AGREGAR_O_MODIFICAR_PROVEEDOR = "/api/Proveedor/AgregarOModificarProveedor";

    private const string GET_PROVEEDORES = "/api/Proveedor/TraerProveedores";

    //Servicios
    
    private const string GET_PLANILLA_SERVICIOS =
        "/api/Servicio/GenerarPlantillaCargaMasivaServicios";

    private const string POST_CARGA_MASIVA_SERVICIOS = "/api/Servicio/CargaMasivaServicios";
    
    private const string LISTA_ITEMS = "/api/Lista/ObtenerListaItemPorId";

    private const string LISTA_ITEMS_POR_SUCURSAL = "/api/Lista/TraerListaItemsConItemsPorSucursal";

    private const string CREAR_MODIFICAR_LISTA_ITEM = "/api/Lista/CrearOModificarListaItem";

    private const string LISTA_DESCUENTOS_ACTIVOS = "/api/Descuento/ObtenerDescuentosActivosPorSucursal";

    private const string LISTA_DESCUENTOS_SERVICIOS_ACTIVOS =
        "/api/Descuento/ObtenerDescuentosServiciosPorSucursal";

    /// <summary>
    /// Holds the same route as LISTA_DESCUENTOS_ACTIVOS.
    /// </summary>
    private const string LISTA_DESCUENTOS_SUCURSAL = "/api/Descuento/ObtenerDescuentosActivosPorSucursal";

    private const string LISTA_DESCUENTOS_PRODUCTOS_ACTIVOS =
        "/api/Descuento/ObtenerDescuentosProductosPorSucursal";

    private const string LISTA_DESCUENTOS_SERVICIOS_ACTIVOS_PARTICULAR =
        "/api/Descuento/ObtenerDescuentosActivosPorServicioYSucursal";

    private const string LISTA_DESCUENTOS_PRODUCTOS_ACTIVOS_PARTICULAR =
        "/api/Descuento/ObtenerDescuentosActivosPorProductoYSucursal";

    private const string BAJA_DESCUENTO = "/api/Descuento/DarBajaDescuento";

    private const string ALTA_DESCUENTO = "/api/Descuento/CrearOModificarDescuento";

    private const string ALTA_DESCUENTO_SUCURSAL = "/api/Descuento/CrearDescuentoSucursal";

    private const string RELACION_PRODUCTO_DESCUENTO = "/api/Descuento/EstablecerRelacionDescuentoProducto";

    private const string RELACION_SERVICIO_DESCUENTO = "/api/Descuento/EstablecerRelacionDescuentoServicio";

    private const string ALTA_DESCUENTO_PRODUCTO = "/api/Descuento/CrearDescuentoYRelacionarProducto";

    private const string ALTA_DESCUENTO_SERVICIO = "/api/Descuento/CrearDescuentoYRelacionarServicio";

    private const string ALTA_VEHICULO = "/api/Vehiculo/AltaOModificarVehiculo";

    private const string TRAER_VEHICULO_PATENTE = "/api/Vehiculo/TraerVehiculoPorPatente";

    private const string TRAER_VEHICULO_ID = "/api/Vehiculo/TraerVehiculoPorId";

    private const string ALTA_OT = "/api/OrdenDeTrabajo/CrearOModificarOrdenDeTrabajo";

    private const string TRAER_OTS_DIA = "/api/OrdenDeTrabajo/ObtenerOrdenesDeTrabajoDiaActual";

    private const string TRAER_OTS_SEMANA = "/api/OrdenDeTrabajo/ObtenerOrdenesDeTrabajoSemanaActual";

    private const string TRAER_OTS = "/api/OrdenDeTrabajo/ObtenerOTsPorSucursal";

    private const string TRAER_OPERADORES = "/api/OrdenDeTrabajo/ObtenerOperadoresPorOrdenDeTrabajo";

    private const string TRAER_SERVICIOS_OPERADOR = "/api/OrdenDeTrabajo/ObtenerServiciosPorOperador";

    private const string TRAER_OT_ID = "/api/OrdenDeTrabajo/ObtenerOTPorId";

    private const string TRAER_IMPORTESDIA = "/api/Documento/ObtenerPagosPorCajaYDia";

    private const string TRAER_IMPORTESDELMES = "/api/Documento/ObtenerTotalesRecaudadosPorDia";

    private const string TRAER_IMPORTESDELMES_CAJA = "/api/Documento/ObtenerTotalesRecaudadosPorDiaYCaja";

    private const string TRAER_FACTURAS7 = "/api/Documento/TraerDocumentosConListaItemsTipo7";

    private const string TRAER_FACTURAS8 = "/api/Documento/TraerDocumentosConListaItemsTipo8";

    private const string TRAER_FACTURAS_NEGOCIO = "/api/Documento/ObtenerFacturasPorProductoYSucursal";

    private const string CARGARFACTURACOMPRA = "/api/Documento/CrearOModificarFacturaCompra";

    private const string CARGARSTOCKFACTURASCOMPRA = "/api/Documento/AumentarStockPorDocumento";

    //Bases
    private const string LOCAL_API = "http://127.0.0.1:5080";
    /// <summary>
    /// Used when useLocalAPI is off. LOCAL_API points at a server on the same machine.
    /// </summary>
    private const string CLOUD_API = "https://api.ralretro.cl";

    //Servicios y tipos de servicio
    private const string OBTENER_SERVICIOS = "/api/Servicio/TraerServicios";
    private const string TRAER_TIPOSERVICIO = "/api/Servicio/TraerTiposServicio";
    private const string ALTA_TIPOSERVICIO = "/api/Servicio/AltaOModificarTipoServicio";
    private const string ALTA_SERVICIO = "/api/Servicio/AltaOModificarServicio";

    //Categorias
    private const string GET_CATEGORIAS = "/api/Categoria/ListarCategorias";
    private const string ALTA_CATEGORIA = "/api/Categoria/AltaOModificarCategoria";
    private const string ALTA_SUBCATEGORIA = "/api/Categoria/AltaOModificarSubcategoria";

    //Clientes
    private const string GET_CLIENTES = "/api/Cliente/ListarClientes";
    private const string CONSULTA_CLIENTE = "/api/Cliente/ConsultaCliente";
    private const string DATA_EMPRESA = "/api/Cliente/DatosEmpresa";
    private const string DATA_PERSONA = "/api/Cliente/DatosPersona";
    private const string ALTA_CLIENTE_EMPRESA = "/api/Cliente/AltaOModificarClienteEmpresa";
    private const string ALTA_CLIENTE_PERSONA = "/api/Cliente/AltaOModificarClientePersona";

    //Colaboradores, sucursales y cajas
    private const string GET_CARGOS = "/api/Colaborador/ListarCargos";
    private const string GET_COLABORADORES = "/api/Colaborador/ListarColaboradores";
    private const string GET_SUCURSALES = "/api/Sucursal/ListarSucursales";
    private const string TRAER_CAJAS = "/api/Caja/TraerCajasPorSucursal";

    //Clasificaciones, productos y stock
    private const string GET_MARCAS = "/api/Marca/ListarMarcas";
    private const string GET_ORIGENES = "/api/Origen/ListarOrigenes";
    private const string GET_MEDIDAS = "/api/Medida/ListarMedidas";
    private const string LISTAR_PRODUCTOS_NEGOCIO = "/api/Producto/ListarProductosNegocio";
    private const string OBTENER_ULTIMO_STOCK_PRODUCTO = "/api/Stock/ObtenerUltimoStockPorProducto";

    //Documentos y pagos
    private const string CREAR_DOCUMENTO = "/api/Documento/CrearOModificarDocumento";
    private const string GET_DOCUMENTOS_DIA = "/api/Documento/ObtenerDocumentosDiaActual";
    private const string GET_DOCUMENTOS_SEMANA = "/api/Documento/ObtenerDocumentosSemanaActual";
    private const string ALTA_PAGO = "/api/Documento/RegistrarPagoYActualizarDocumento";

    //Negocios
    private const string OBTENER_ULTIMOS_NEGOCIOS = "/api/Negocio/ObtenerUltimosNegocios";
    private const string CARGAR_NEGOCIO_FACTURA = "/api/Negocio/CargarNegocioFactura";

    //Retiros
    private const string TRAER_RETIROS_DIA = "/api/Retiro/TraerRetirosPorCajaYDia";
    private const string TRAER_RETIROS_MES = "/api/Retiro/TraerRetirosPorMes";
    private const string TRAER_RETIROS_MES_CAJA = "/api/Retiro/TraerRetirosPorMesYCaja";

    #endregion

    
    /// <summary>
    /// Unity runs Awake for the scene's objects before any Start, so a caller that starts a request
    /// in its own Start already finds Instance and DEFAULT_API set.
    /// </summary>
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // Destroys only this component, not its GameObject.
            Destroy(this);
        }
        else
        {
            Instance = this;
        }

        // The base is chosen once from the Inspector flag. All routes built afterwards use it.
        if (useLocalAPI)
        {
            DEFAULT_API = LOCAL_API;
        }
        else
        {
            DEFAULT_API = CLOUD_API;
        }
    }

    #region Peticiones

    /// <summary>
    /// For GET, data is ignored and no body is sent. For POST, data goes through Newtonsoft's
    /// default settings as UTF-8 JSON, so null members are written as JSON null, and a null data
    /// object becomes the body text null.
    /// </summary>
    private UnityWebRequest CreateRequestData(string uri, RequestType requestType, object data)
    {
        UnityWebRequest request;
        if (requestType == RequestType.GET)
        {
            request = UnityWebRequest.Get(uri);
        }
        else
        {
            // A UnityWebRequest built with this constructor has no handlers, so both are attached
            // here. Without the DownloadHandlerBuffer, the coroutines could not read
            // downloadHandler.text.
            request = new UnityWebRequest(uri, "POST");
            byte[] cuerpo = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data));
            request.uploadHandler = new UploadHandlerRaw(cuerpo);
            request.downloadHandler = new DownloadHandlerBuffer();
            // Only POST requests carry a body, so only they get a Content-Type header.
            request.SetRequestHeader("Content-Type", "application/json");
        }
        // Both verbs ask for a JSON reply.
        request.SetRequestHeader("Accept", "application/json");
        return request;
    }

    /// <summary>
    /// Writes the full URL and the raw reply body to the Unity console. Among these coroutines,
    /// only the per-caja totals query calls it.
    /// </summary>
    private void PrintResult(UnityWebRequest request, string uri)
    {
        Debug.Log(uri + " -> " + request.downloadHandler.text);
    }

    // Operaciones que solo confirman: se avisa el éxito y, en altas, bajas y movimientos, se muestra el mensaje de la API
    private IEnumerator ConfirmarOperacionAPI(string ruta, RequestType tipo, object datos, GameEventSO exito, bool mostrarMensaje)
    {
        // Shared flow for calls whose reply only needs confirming, with no payload to store. For
        // example, {"success":true,"mensaje":"Guardado"} with mostrarMensaje true shows Guardado
        // and then raises exito. With mostrarMensaje false, only exito is raised.
        // {"success":false,"error":"X"} shows X and skips exito.
        UnityWebRequest operacionRequest = CreateRequestData(DEFAULT_API + ruta, tipo, datos);

        // The wait sits before the try because C# does not allow yield return inside a try that
        // has a catch. A failed connection does not throw here; its empty or non-JSON body fails
        // in the parse or lookup below and ends in the catch.
        yield return operacionRequest.SendWebRequest();

        try
        {
            // The cast needs a top-level JSON object. An array, plain value or empty body throws,
            // and the catch reports it with the route name.
            JSONObject jsonResponse = (JSONObject)JSON.Parse(operacionRequest.downloadHandler.text);

            // A reply whose success is not true takes the error branch, and the server's error
            // text is shown as is.
            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
                // yield break inside the try still runs the finally, so the request is disposed
                // and OffCargaScreen is raised on server errors too.
                yield break;
            }

            if (mostrarMensaje)
            {
                Modal.Raise(jsonResponse["mensaje"]);
            }
            exito.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en " + ruta + ": " + ex.Message);
        }
        finally
        {
            // Disposal happens in the finally so the native request is freed on every exit from
            // the try: success, server error or exception.
            operacionRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }

    #endregion

    #region APIS Get y Post Importes en Mes y Día GENERICAS

    /// <summary>
    /// Returns at once. The totals arrive later in DataManager.Instance.importesDelMesPorDia,
    /// announced by listaRecaudacionesDelMesRecibida, so callers must wait for the event rather
    /// than read the field right after this call. Parameters left null are sent as JSON null.
    /// </summary>
    public void ObtenerTotalesRecaudadosPorDiaYCaja(int idSucursal, int? mes, int? anio, int? idCaja)
    {
        StartCoroutine(ObtenerTotalesRecaudadosPorDiaYCajaAPI(idSucursal, mes, anio, idCaja));
    }

    /// <summary>
    /// Uses the same storage field and success event as ObtenerTotalesRecaudadosPorDiaAPI,
    /// differing only in route and in the optional caja filter.
    /// </summary>
    private IEnumerator ObtenerTotalesRecaudadosPorDiaYCajaAPI(int idSucursal, int? mes, int? anio, int? idCaja)
    {
        string fullApiUrl = DEFAULT_API + TRAER_IMPORTESDELMES_CAJA;

        TotalesRecaudadosPorDiaYCajaRequest request = new TotalesRecaudadosPorDiaYCajaRequest
        {
            IdSucursal = idSucursal,
            Mes = mes,
            Anio = anio,
            IdCaja = idCaja
        };

        UnityWebRequest webRequest = CreateRequestData(fullApiUrl, RequestType.POST, request);

        yield return webRequest.SendWebRequest();
        // Logs the reply before parsing, so a body that later fails to parse can still be seen in
        // the console.
        PrintResult(webRequest, fullApiUrl);

        // The body is read once before the try, and the parse uses that same text.
        string response = webRequest.downloadHandler.text;

        try
        {
            JSONObject jsonResponse = (JSONObject)JSON.Parse(response);

            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
                yield break; // Si hay un error, sale de la corrutina
            }

            // Actualizar el modelo con los datos recibidos
            List<TotalesRecaudadosPorDiaViewModel> totales = ConvertirJSONATotalesPorDia(jsonResponse["objetoGenerico"]);
            // The whole list is replaced. Because the assignment comes after a successful
            // conversion, a conversion that throws leaves the previous list in DataManager
            // untouched.
            DataManager.Instance.importesDelMesPorDia = totales;

            listaRecaudacionesDelMesRecibida.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en ObtenerTotalesRecaudadosPorDiaYCajaAPI: " + ex.Message);
        }
        finally
        {
            webRequest.Dispose();
            OffCargaScreen.Raise();
        }

        #endregion
    }

    #region APIS Alta Pago Documento y Get Pago por Id Documento

    public void ObtenerPagoPorIdDocumento(int idDocumento)
    {
        StartCoroutine(ObtenerPagoPorIdDocumentoAPI(idDocumento));
    }

    /// <summary>
    /// On success this coroutine stores the payment and shows a fixed message, but raises no data
    /// event. Code that needs pagoConsultado must learn from elsewhere that it has been set.
    /// </summary>
    private IEnumerator ObtenerPagoPorIdDocumentoAPI(int idDocumento)
    {
        string fullApiUrl = DEFAULT_API + GET_PAGO;

        IdDocumentoViewModel request = new IdDocumentoViewModel
        {
            IdDocumento = idDocumento
        };

        UnityWebRequest pagoRequest = CreateRequestData(fullApiUrl, RequestType.POST, request);

        yield return pagoRequest.SendWebRequest();

        string response = pagoRequest.downloadHandler.text;

        try
        {
            JSONObject jsonResponse = (JSONObject)JSON.Parse(response);

            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
                yield break;
            }

            // Parsear respuesta exitosa y actualizar el modelo de datos
            Pago pagoRecibido = ConvertirJSONAPago(jsonResponse["objetoGenerico"]);
            // Overwrites any payment stored by an earlier query.
            DataManager.Instance.pagoConsultado = pagoRecibido;

            Modal.Raise("Pago obtenido con éxito.");
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en ObtenerPagoPorIdDocumentoAPI: " + ex.Message);
        }
        finally
        {
            pagoRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// The key names must match the reply exactly, including their mixed casing such as
    /// id_ListaItem and total_Pagado. A missing numeric key reads as 0 through SimpleJSON. A
    /// missing or malformed fecha_modificacion makes DateTime.Parse throw under the current
    /// culture, and the calling coroutine's catch turns that into a modal. Example:
    /// {"id":4,"id_documento":9,"total_Pagado":1200.5,...} gives Id 4, IdDocumento 9, TotalPagado
    /// 1200.5.
    /// </summary>
    private Pago ConvertirJSONAPago(JSONNode data)
    {
        return new Pago
        {
            Id = data["id"].AsInt,
            IdDocumento = data["id_documento"].AsInt,
            IdColaborador = data["id_colaborador"].AsInt,
            IdSucursal = data["id_sucursal"].AsInt,
            IdCaja = data["id_caja"].AsInt,
            IdListaItem = data["id_ListaItem"].AsInt,
            IdEstadoPago = data["id_estado_pago"].AsInt,
            FechaModificacion = DateTime.Parse(data["fecha_modificacion"]),
            TotalPagado = data["total_Pagado"].AsDecimal
        };
    }

    public void RegistrarPagoYActualizarDocumento(PagoViewModel pagoViewModel)
    {
        StartCoroutine(RegistrarPagoYActualizarDocumentoAPI(pagoViewModel));
    }

    /// <summary>
    /// The success payload here is a document, not a payment. It is converted with
    /// ConvertirJSONADocumento and stored before PagoExitoso is raised.
    /// </summary>
    private IEnumerator RegistrarPagoYActualizarDocumentoAPI(PagoViewModel pagoViewModel)
    {
        string fullApiUrl = DEFAULT_API + ALTA_PAGO;

        UnityWebRequest pagoRequest = CreateRequestData(fullApiUrl, RequestType.POST, pagoViewModel);

        yield return pagoRequest.SendWebRequest();

        string response = pagoRequest.downloadHandler.text;

        try
        {
            JSONObject jsonResponse = (JSONObject)JSON.Parse(response);

            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
                yield break;
            }

            // Parsear respuesta exitosa y actualizar el modelo de datos
            Documento documentoParaImprimir = ConvertirJSONADocumento(jsonResponse["objetoGenerico"]);
            // Both fields receive the same converted document before PagoExitoso fires, so
            // listeners of that event can read either one.
            DataManager.Instance.documentoConsultado = documentoParaImprimir;
            DataManager.Instance.documentoParaImpresion = documentoParaImprimir;

            // The modal is raised before PagoExitoso, so listeners of both see them in that order.
            Modal.Raise("Pago registrado y documento actualizado con éxito.");

            PagoExitoso.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en RegistrarPagoYActualizarDocumentoAPI: " + ex.Message);
        }
        finally
        {
            pagoRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }

    #endregion

    #region APIS Get y Post Importes en Mes y Día General

    public void ObtenerTotalesRecaudadosPorDia(int idSucursal, int mes, int anio)
    {
        StartCoroutine(ObtenerTotalesRecaudadosPorDiaAPI(idSucursal, mes, anio));
    }

    /// <summary>
    /// Unlike the per-caja variant, this coroutine raises OffCargaScreen inside the try and inside
    /// the catch rather than in the finally. The finally only disposes the request.
    /// </summary>
    private IEnumerator ObtenerTotalesRecaudadosPorDiaAPI(int idSucursal, int mes, int anio)
    {
        TotalesRecaudadosPorMesRequest request = new TotalesRecaudadosPorMesRequest
        {
            IdSucursal = idSucursal,
            Mes = mes,
            Anio = anio
        };

        string fullApiUrl = DEFAULT_API + TRAER_IMPORTESDELMES;
        UnityWebRequest totalesRequest = CreateRequestData(fullApiUrl, RequestType.POST, request);

        yield return totalesRequest.SendWebRequest();

        string response = totalesRequest.downloadHandler.text;
        try
        {
            JSONObject jsonResponse = (JSONObject)JSON.Parse(response);

            // The error branch does not leave the coroutine, so execution falls through to the
            // OffCargaScreen raise that follows the if/else.
            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
            }
            else
            {
                // Conversion runs before the assignment, so a bad date in any element throws and
                // leaves the previous list in place.
                List<TotalesRecaudadosPorDiaViewModel> totales = ConvertirJSONATotalesPorDia(jsonResponse["objetoGenerico"]);
                DataManager.Instance.importesDelMesPorDia = totales;
                listaRecaudacionesDelMesRecibida.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise("Error en ObtenerTotalesRecaudadosPorDiaAPI: " + e.Message);
            // Covers exceptions thrown during parsing or conversion, so the event also fires when
            // the try body throws.
            OffCargaScreen.Raise();
        }
        finally 
        {
            totalesRequest.Dispose();
        }
    }

    public void ObtenerPagosPorCajaYDia(int idCaja, DateTime fecha)
    {
        StartCoroutine(ObtenerPagosPorCajaYDiaAPI(idCaja, fecha));
    }

    /// <summary>
    /// Same structure as the monthly totals: the result replaces importesDelDia,
    /// ListaRecaudacionDiariaRecibida is raised on success, and OffCargaScreen is raised in both
    /// the try and the catch.
    /// </summary>
    private IEnumerator ObtenerPagosPorCajaYDiaAPI(int idCaja, DateTime fecha)
    {
        string fullApiUrl = DEFAULT_API + TRAER_IMPORTESDIA;

        // Fecha is serialized by Newtonsoft in its default ISO-style format, including the time
        // part of the DateTime passed in.
        var request = new PagosPorCajaYDiaRequest
        {
            IdCaja = idCaja,
            Fecha = fecha
        };

        UnityWebRequest pagosRequest = CreateRequestData(fullApiUrl, RequestType.POST, request);

        yield return pagosRequest.SendWebRequest();

        string response = pagosRequest.downloadHandler.text;
        try
        {
            JSONObject jsonResponse = (JSONObject)JSON.Parse(response);

            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
            }
            else
            {
                // Usa la función auxiliar para parsear y actualizar DataManager.Instance.importesDelDia
                List<PagosPorCajaYDiaViewModel> pagos =
                    ConvertirJSONAPagosPorCajaYDia(jsonResponse["objetoGenerico"]);
                // Replaced only after the whole array has converted, so a conversion that throws
                // keeps the earlier day's data.
                DataManager.Instance.importesDelDia = pagos;

                ListaRecaudacionDiariaRecibida.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise("Error en ObtenerPagosPorCajaYDiaAPI: " + e.Message);
            OffCargaScreen.Raise();
        }
        finally
        {
            pagosRequest.Dispose();
        }
    }

    #endregion

    #region APIS Retiros por Día y Mes

    /// <summary>
    /// The day query reuses PagosPorCajaYDiaRequest as its body. delDia true sends the result to
    /// retirosDelDia and RetirosDiariosRecibidos.
    /// </summary>
    public void TraerRetirosPorCajaYDia(int idCaja, DateTime fecha)
    {
        StartCoroutine(TraerRetirosAPI(TRAER_RETIROS_DIA, new PagosPorCajaYDiaRequest { IdCaja = idCaja, Fecha = fecha }, true));
    }

    public void TraerRetirosPorMes(int idSucursal, int mes, int anio)
    {
        // delDia false sends the result to retirosDelMes and RetirosMensualesRecibidos.
        StartCoroutine(TraerRetirosAPI(TRAER_RETIROS_MES, new TotalesRecaudadosPorMesRequest { IdSucursal = idSucursal, Mes = mes, Anio = anio }, false));
    }

    /// <summary>
    /// This method is not an iterator itself. It builds the request body at once and returns
    /// TraerRetirosAPI's iterator, which does nothing until it is handed to StartCoroutine. Its
    /// results land in the monthly fields.
    /// </summary>
    private IEnumerator TraerRetirosPorMesYCajaAPI(int idSucursal, int idCaja, int mes, int anio)
    {
        var request = new TotalesRecaudadosPorDiaYCajaRequest { IdSucursal = idSucursal, Mes = mes, Anio = anio, IdCaja = idCaja };
        return TraerRetirosAPI(TRAER_RETIROS_MES_CAJA, request, false);
    }

    // Los retiros del día y del mes comparten respuesta; solo cambia dónde se guardan
    private IEnumerator TraerRetirosAPI(string ruta, object consulta, bool delDia)
    {
        // consulta is serialized as whatever object the caller built, so each wrapper chooses the
        // body shape and TraerRetirosAPI stays unaware of it.
        UnityWebRequest retirosRequest = CreateRequestData(DEFAULT_API + ruta, RequestType.POST, consulta);

        yield return retirosRequest.SendWebRequest();

        try
        {
            JSONObject jsonResponse = (JSONObject)JSON.Parse(retirosRequest.downloadHandler.text);

            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
                yield break;
            }

            // Only monto is read from each element. Example: objetoGenerico
            // [{"monto":1500},{"monto":200}] gives two view models with Monto 1500 and 200, in
            // that order. An empty array gives an empty list, which still replaces the stored one
            // and raises the event.
            List<RetiroResultViewModel> retiros = ConvertirLista(jsonResponse["objetoGenerico"],
                nodo => new RetiroResultViewModel { Monto = nodo["monto"].AsDecimal });
            // The flag picks both the DataManager field and the event, so the day and month
            // screens never overwrite each other's list.
            if (delDia)
            {
                DataManager.Instance.retirosDelDia = retiros;
                RetirosDiariosRecibidos.Raise();
            }
            else
            {
                DataManager.Instance.retirosDelMes = retiros;
                RetirosMensualesRecibidos.Raise();
            }
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en TraerRetirosAPI: " + ex.Message);
        }
        finally
        {
            retirosRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }

    #endregion

    #region Conversión JSON a Listas

    /// <summary>
    /// One view model per array element, keeping the server's order. An empty array gives an empty
    /// list. A single unparseable fecha throws and aborts the whole conversion, so a partly
    /// converted list is never returned.
    /// </summary>
    private List<TotalesRecaudadosPorDiaViewModel> ConvertirJSONATotalesPorDia(JSONNode data)
    {
        List<TotalesRecaudadosPorDiaViewModel> totalesPorDia = new List<TotalesRecaudadosPorDiaViewModel>();

        foreach (JSONNode nodo in data.AsArray)
        {
            totalesPorDia.Add(new TotalesRecaudadosPorDiaViewModel
            {
                Fecha = DateTime.Parse(nodo["fecha"]),
                TotalRecaudado = nodo["totalRecaudado"].AsDecimal,
                Efectivo = nodo["efectivo"].AsDecimal,
                TarjetaCredito = nodo["tarjetaCredito"].AsDecimal,
                TarjetaDebito = nodo["tarjetaDebito"].AsDecimal,
                TransferenciaBancaria = nodo["transferenciaBancaria"].AsDecimal,
                Cheque = nodo["cheque"].AsDecimal,
                CuentaCorriente = nodo["cuentaCorriente"].AsDecimal
            });
        }

        return totalesPorDia;
    }

    /// <summary>
    /// Works like the daily-totals conversion but with per-payment fields. NumerosComprobante is
    /// kept as the node's raw string value rather than parsed.
    /// </summary>
    private List<PagosPorCajaYDiaViewModel> ConvertirJSONAPagosPorCajaYDia(JSONNode data)
    {
        List<PagosPorCajaYDiaViewModel> pagosPorCajaYDia = new List<PagosPorCajaYDiaViewModel>();

        foreach (JSONNode nodo in data.AsArray)
        {
            pagosPorCajaYDia.Add(new PagosPorCajaYDiaViewModel
            {
                FechaHoraPago = DateTime.Parse(nodo["fechaHoraPago"]),
                TotalPagado = nodo["totalPagado"].AsDecimal,
                IdDocumento = nodo["idDocumento"].AsInt,
                IdSucursal = nodo["idSucursal"].AsInt,
                IdColaborador = nodo["idColaborador"].AsInt,
                Efectivo = nodo["efectivo"].AsDecimal,
                TarjetaCredito = nodo["tarjetaCredito"].AsDecimal,
                TarjetaDebito = nodo["tarjetaDebito"].AsDecimal,
                TransferenciaBancaria = nodo["transferenciaBancaria"].AsDecimal,
                Cheque = nodo["cheque"].AsDecimal,
                CuentaCorriente = nodo["cuentaCorriente"].AsDecimal,
                NumerosComprobante = nodo["numerosComprobante"].Value
            });
        }

        return pagosPorCajaYDia;
    }

    /// <summary>
    /// Generic helper: it applies convertir to each array element in order and collects the
    /// results. An empty array returns an empty list, and an exception from convertir propagates to
    /// the calling coroutine's catch.
    /// </summary>
    private List<T> ConvertirLista<T>(JSONNode data, Func<JSONNode, T> convertir)
    {
        List<T> lista = new List<T>();
        foreach (JSONNode nodo in data.AsArray)
        {
            lista.Add(convertir(nodo));
        }
        return lista;
    }

    private List<string> ConvertirListaDeTextos(JSONNode data)
    {
        // Returns null, not an empty list, for an absent or JSON-null node, so callers can tell
        // "no list" from "empty list". Each element is taken through SimpleJSON's string
        // conversion.
        return data == null || data.IsNull ? null : ConvertirLista(data, nodo => (string)nodo);
    }

    private static int? EnteroONulo(JSONNode nodo)
    {
        // JSON null or an absent node gives null, and anything else gives AsInt. For example, 7
        // gives 7 and null gives null instead of the 0 a plain AsInt would return.
        return nodo == null || nodo.IsNull ? (int?)null : nodo.AsInt;
    }

    private static DateTime? FechaONula(JSONNode nodo)
    {
        // Same null rule as EnteroONulo, but dates go through DateTime.Parse, which throws on a
        // non-null value it cannot read.
        return nodo == null || nodo.IsNull ? (DateTime?)null : DateTime.Parse(nodo);
    }

    #endregion

    #region APIS OrdenDeTrabajo

    public void ObtenerOTPorId(int idOrdenTrabajo)
    {
        StartCoroutine(ObtenerOTPorIdAPI(idOrdenTrabajo));
    }

    /// <summary>
    /// On success, stores the order in ordenConsultada, shows a confirmation and raises
    /// OrdenRecibida. The server-error branch shows the error and continues to the OffCargaScreen
    /// raise after the if/else.
    /// </summary>
    private IEnumerator ObtenerOTPorIdAPI(int idOrdenTrabajo)
    {
        string fullApiUrl = DEFAULT_API + TRAER_OT_ID;

        var ordenTrabajoRequest = new IdOrdenTrabajoViewModel
        {
            IdOrdenTrabajo = idOrdenTrabajo
        };

        UnityWebRequest ordenRequest = CreateRequestData(fullApiUrl, RequestType.POST, ordenTrabajoRequest);

        yield return ordenRequest.SendWebRequest();

        string response = ordenRequest.downloadHandler.text;
        try
        {
            JSONObject jsonResponse = (JSONObject)JSON.Parse(response);

            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
            }
            else
            {
                JSONNode objetoGenerico = jsonResponse["objetoGenerico"];
                // The conversion runs before the assignment, so a throw inside ConvertirJSONAOrden
                // leaves the previously stored order in place.
                OrdenDeTrabajo ordenTrabajoResponse = ConvertirJSONAOrden(objetoGenerico);
                DataManager.Instance.ordenConsultada = ordenTrabajoResponse;
                Modal.Raise("Orden de Trabajo obtenida exitosamente.");
                OrdenRecibida.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise("Error: " + e.Message);
            OffCargaScreen.Raise();
        }

        // Disposal sits after the try/catch instead of in a finally. It is reached once the try or
        // the catch finishes without throwing again.
        ordenRequest.Dispose();
    }

    public void CrearOModificarOrdenDeTrabajo(AltaOrdenDeTrabajoViewModel ordenDeTrabajo)
    {
        StartCoroutine(CrearOModificarOrdenDeTrabajoAPI(ordenDeTrabajo));
    }

    /// <summary>
    /// The order is sent as the caller built it. On success the server's version of the order,
    /// converted with ConvertirJSONAOrden, replaces ordenConsultada before
    /// OrdenModificacionOAltaExitoso is raised.
    /// </summary>
    private IEnumerator CrearOModificarOrdenDeTrabajoAPI(AltaOrdenDeTrabajoViewModel ordenDeTrabajo)
    {
        string fullApiUrl = DEFAULT_API + ALTA_OT;

        UnityWebRequest ordenRequest = CreateRequestData(fullApiUrl, RequestType.POST, ordenDeTrabajo);

        yield return ordenRequest.SendWebRequest();

        string response = ordenRequest.downloadHandler.text;

        try
        {
            JSONObject jsonResponse = (JSONObject)JSON.Parse(response);

            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
            }
            else
            {
                JSONNode objetoGenerico = jsonResponse["objetoGenerico"];
                OrdenDeTrabajo ordenTrabajoResponse = ConvertirJSONAOrden(objetoGenerico);
                DataManager.Instance.ordenConsultada = ordenTrabajoResponse;
                Modal.Raise("Orden de trabajo Guardada.");
                OrdenModificacionOAltaExitoso.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise("Error: " + e.Message);
            OffCargaScreen.Raise();
        }

        OffCargaScreen.Raise();
        ordenRequest.Dispose();
    }

    /// <summary>
    /// These three starters return immediately. Their results reach listeners later, through
    /// DataManager and an event raised by each coroutine.
    /// </summary>
    public void ObtenerOrdenesDiaActual(int idSucursal)
    {
        StartCoroutine(ObtenerOrdenesDiaActualAPI(idSucursal));
    }

    public void ObtenerOrdenesSemanaActual(int idSucursal)
    {
        StartCoroutine(ObtenerOrdenesSemanaActualAPI(idSucursal));
    }

    public void ObtenerTodasLasOrdenes(int idSucursal)
    {
        StartCoroutine(ObtenerTodasLasOrdenesAPI(idSucursal));
    }

    /// <summary>
    /// Lists the orders for one sucursal into DataManager.Instance.ordenesConsultadas and raises
    /// OrdenesRecibidas once the whole array is in.
    /// </summary>
    private IEnumerator ObtenerOrdenesDiaActualAPI(int idSucursal)
    {
        string fullApiUrl = DEFAULT_API + TRAER_OTS_DIA;

        var sucursalRequest = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        UnityWebRequest ordenRequest = CreateRequestData(fullApiUrl, RequestType.POST, sucursalRequest);

        yield return ordenRequest.SendWebRequest();

        string response = ordenRequest.downloadHandler.text;
        try
        {
            JSONObject jsonResponse = (JSONObject)JSON.Parse(response);

            if (!jsonResponse["success"].AsBool)
            {
                Modal.Raise(jsonResponse["error"]);
            }
            else
            {
                JSONNode objetoGenerico = jsonResponse["objetoGenerico"];
                // The list is emptied before the loop so it holds only this reply's orders. If a
                // node fails to convert partway through, the list keeps the orders added before it
                // and OrdenesRecibidas is not raised.
                DataManager.Instance.ordenesConsultadas.Clear();

                foreach (JSONNode nodo in objetoGenerico.AsArray)
                {
                    OrdenDeTrabajo ot = ConvertirJSONAOrden(nodo);
                    DataManager.Instance.ordenesConsultadas.Add(ot);
                }
                // Raised after the loop, so listeners see the full list rather than one order at a
                // time.
                OrdenesRecibidas.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en ObtenerOrdenesDiaActualAPI: " + e.Message);
        }

        OffCargaScreen.Raise();
        ordenRequest.Dispose();
    }

    #endregion
}
