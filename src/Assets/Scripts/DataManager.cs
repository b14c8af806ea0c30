/*
 * Keeps one shared instance that caches what the client has loaded: session data (credentials,
 * branch, cash register), inventory, services, staff, customers, documents, report rows and work
 * orders, all in public fields that other scripts fill and read directly. Awake publishes the
 * first instance through Instance. Apart from AsignarCaja, CompletarTarea and the Limpiar methods,
 * the methods only search or sum the cached lists. They give an empty string, null, 0 or an empty
 * result when nothing matches, so their answers are only as current as the last load.
 * tareasPendientes counts the initial load down through CompletarTarea.
 */
using System.Collections.Generic;
using UnityEngine;

public class DataManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; until some DataManager has awakened it is null, and reading a member through
    /// it throws.
    /// </summary>
    public static DataManager Instance;

    // Sesion
    public CredencialesColaborador Credenciales;
    public Sucursal sucursalActual;
    public Empresa CasaMatriz;
    public Caja CajaActual;
    /// <summary>
    /// Source list for AsignarCaja; a register is only found there if it was loaded into this list
    /// first.
    /// </summary>
    public List<Caja> cajasConsultadas = new List<Caja>();
    public List<Sucursal> sucursales = new List<Sucursal>();
    public List<Plaza> Plazas = new List<Plaza>();

    // Carga inicial: tipos de servicio, categorias y cargos
    public int tareasPendientes = 3;

    // Inventario
    public List<Categoria> categorias = new List<Categoria>();
    public List<Marca> marcas = new List<Marca>();
    public List<Origen> origenes = new List<Origen>();
    public List<Producto> productos = new List<Producto>();
    public List<ProductoResultado> productosVenta = new List<ProductoResultado>();
    public Producto ProductoConsultado;
    public List<Stock> stockConsultado = new List<Stock>();
    public List<Stock> stockGlobal = new List<Stock>();
    public List<UbicacionStock> ubicaciones = new List<UbicacionStock>();
    public List<Negocio> negocios = new List<Negocio>();
    public List<Proveedor> proveedores = new List<Proveedor>();

    // Servicios
    public List<TipoServicio> tiposServicios = new List<TipoServicio>();
    public List<Servicio> servicios = new List<Servicio>();
    public Servicio ServicioConsultado;
    public List<DescuentoActivoServicioViewModel> descuentosServiciosParticular = new List<DescuentoActivoServicioViewModel>();

    // Colaboradores
    public List<Cargo> Cargos = new List<Cargo>();
    public List<Colaborador> colaboradores = new List<Colaborador>();

    // Clientes
    public List<Cliente> clientes = new List<Cliente>();
    public Cliente clienteConsultado;
    /// <summary>
    /// Starts as a client with an empty rut instead of null, so reading ClienteCopiado.id_rut does
    /// not throw before anything replaces it.
    /// </summary>
    public Cliente ClienteCopiado = new Cliente { id_rut = "" };
    public DatosParticular ParticularConsultado;
    public Persona PersonaConsultada;
    public Empresa EmpresaConsultada;

    // Documentos y pagos
    public List<Documento> documentos = new List<Documento>();
    public List<Documento> facturasIngresadas = new List<Documento>();
    /// <summary>
    /// Starts as an empty Documento, unlike the other single consulted objects here, which start
    /// null.
    /// </summary>
    public Documento documentoConsultado = new Documento();
    public Documento documentoParaImpresion;
    public AltaOModificacionDocumentoViewModel documentoAEmitir;
    public ListaItem CarroActual;
    public Pago pagoConsultado;

    // Reportes
    public List<TotalesRecaudadosPorDiaViewModel> importesDelMesPorDia = new List<TotalesRecaudadosPorDiaViewModel>();
    public List<PagosPorCajaYDiaViewModel> importesDelDia = new List<PagosPorCajaYDiaViewModel>();
    public List<RetiroResultViewModel> retirosDelDia = new List<RetiroResultViewModel>();
    public List<RetiroResultViewModel> retirosDelMes = new List<RetiroResultViewModel>();

    // Ordenes de trabajo
    public OrdenDeTrabajo ordenConsultada;
    public List<OrdenDeTrabajo> ordenesConsultadas = new List<OrdenDeTrabajo>();
    public List<OperadorServicio> operadoresConsultados = new List<OperadorServicio>();
    public Vehiculo VehiculoConsultado;

    /// <summary>
    /// The first instance to wake becomes Instance. Any later one runs Destroy(this), which removes
    /// only this component and leaves its GameObject alive.
    /// </summary>
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this);
        }
        else
        {
            Instance = this;
        }
    }

    /// <summary>
    /// With no match Find returns null, so CajaActual is cleared rather than keeping the previously
    /// assigned register.
    /// </summary>
    public void AsignarCaja(int idCaja)
    {
        CajaActual = cajasConsultadas.Find(c => c.Id == idCaja);
    }

    /// <summary>
    /// Logs once, when the counter reaches 0. After that the guard stops further decrements, so the
    /// counter stays at 0. For example, with 3 pending the third call logs and a fourth does
    /// nothing.
    /// </summary>
    public void CompletarTarea()
    {
        if (tareasPendientes > 0 && --tareasPendientes == 0)
        {
            Debug.Log("Carga inicial completada");
        }
    }

    /// <summary>
    /// Each Limpiar method empties its list in place rather than replacing it, so other holders of
    /// the same list reference see it empty too.
    /// </summary>
    public void LimpiarCategorias()
    {
        categorias.Clear();
    }

    public void LimpiarCargos()
    {
        Cargos.Clear();
    }

    public void LimpiarClientes()
    {
        clientes.Clear();
    }

    #region Nombres
    /// <summary>
    /// Each lookup below returns the Nombre of the first match, or an empty string when the id is
    /// absent or the match's name is null.
    /// </summary>
    public string GetMarca(int idMarca)
    {
        return marcas.Find(m => m.Id == idMarca)?.Nombre ?? "";
    }

    public string GetNombreOrigenById(int idOrigen)
    {
        return origenes.Find(o => o.Id == idOrigen)?.Nombre ?? "";
    }

    public string GetCategoria(int idCategoria)
    {
        return categorias.Find(c => c.Id == idCategoria)?.Nombre ?? "";
    }

    /// <summary>
    /// The subcategory is searched only inside the given category, so a subcategory id that belongs
    /// to another category gives an empty string.
    /// </summary>
    public string GetSubcategoria(int idCategoria, int idSubcategoria)
    {
        Categoria c = categorias.Find(x => x.Id == idCategoria);
        return c?.Subcategorias.Find(s => s.Id == idSubcategoria)?.Nombre ?? "";
    }

    /// <summary>
    /// Returns the first category whose Subcategorias contains the id.
    /// </summary>
    public string GetNombreCategoriaBySubcategoriaId(int idSubcategoria)
    {
        return categorias.Find(c => c.Subcategorias.Exists(s => s.Id == idSubcategoria))?.Nombre ?? "";
    }

    /// <summary>
    /// Scans categories in order and returns the first matching subcategory's own name. A match
    /// with a null Nombre returns null here, not an empty string.
    /// </summary>
    public string GetNombreSubcategoriaById(int idSubcategoria)
    {
        foreach (Categoria c in categorias)
        {
            Subcategoria s = c.Subcategorias.Find(x => x.Id == idSubcategoria);
            if (s != null) return s.Nombre;
        }
        return "";
    }

    public string ObtenerNombreUbicacionPorId(int idUbicacionStock)
    {
        return ubicaciones.Find(u => u.Id == idUbicacionStock)?.NombreUbicacion ?? "";
    }

    public string ObtenerNombreSucursalPorId(int idSucursal)
    {
        return sucursales.Find(s => s.id == idSucursal)?.Nombre ?? "";
    }

    /// <summary>
    /// Gives an empty string both when the branch is unknown and when it has no Plaza.
    /// </summary>
    public string ObtenerNombrePlazaPorIdSucursal(int idSucursal)
    {
        return sucursales.Find(s => s.id == idSucursal)?.Plaza?.NombrePlaza ?? "";
    }

    public string ObtenerNombreTipoServicioPorId(int idTipoServicio)
    {
        return tiposServicios.Find(t => t.Id == idTipoServicio)?.TipoServicioNombre ?? "";
    }

    // null si el producto no tiene codigo de proveedor
    public string ObtenerCodigoProveedorPorCodigoInterno(string codigoInterno)
    {
        // Also null when no product has that internal code; the comparison is exact and
        // case-sensitive.
        return productos.Find(p => p.CodigoInterno == codigoInterno)?.CodigoProveedor;
    }
    #endregion

    #region Listas
    /// <summary>
    /// FindAll returns a new list, empty when nothing matches, never null.
    /// </summary>
    public List<UbicacionStock> ObtenerUbicacionesPorSucursal(int idSucursal)
    {
        return ubicaciones.FindAll(u => u.IdSucursal == idSucursal);
    }

    public List<Sucursal> ObtenerSucursalesPorPlaza(int idPlaza)
    {
        // Branches without a Plaza are skipped instead of throwing.
        return sucursales.FindAll(s => s.Plaza != null && s.Plaza.Id == idPlaza);
    }
    #endregion

    #region Stock y precios
    public Stock ObtenerStockPorIdUbicacionStock(int idUbicacionStock)
    {
        // Reads stockConsultado, the last queried stock, not stockGlobal; null when no entry has
        // that location.
        return stockConsultado.Find(s => s.IdUbicacionStock == idUbicacionStock);
    }

    // Suma las ubicaciones de la sucursal
    public Stock ObtenerStockSucursalPorIdDeProducto(int idProducto, int idSucursal)
    {
        // Builds a new Stock carrying only the two ids and the summed Cantidad. For example,
        // entries of 4 and 6 for that product and branch give Cantidad 10.
        Stock total = new Stock { IdProducto = idProducto, IdSucursal = idSucursal };
        foreach (Stock s in stockConsultado)
        {
            if (s.IdProducto == idProducto && s.IdSucursal == idSucursal) total.Cantidad += s.Cantidad;
        }
        return total;
    }

    /// <summary>
    /// Adds up every location and branch present in stockConsultado; 0 when the product is absent.
    /// </summary>
    public int ObtenerCantidadTotalPorIdProducto(int idProducto)
    {
        int total = 0;
        foreach (Stock s in stockConsultado)
        {
            if (s.IdProducto == idProducto) total += s.Cantidad;
        }
        return total;
    }

    public ProductoResultado ObtenerProductoResultadoPorId(int idProducto)
    {
        return productosVenta.Find(p => p.Id == idProducto);
    }

    /// <summary>
    /// FindLast: when several negocios exist for the product, the last one in list order sets the
    /// price; 0 when there is none.
    /// </summary>
    public decimal ObtenerPrecioFinal(int idProducto)
    {
        return negocios.FindLast(n => n.IdProducto == idProducto)?.PrecioFinal ?? 0;
    }

    /// <summary>
    /// Same last-entry rule as ObtenerPrecioFinal, returning that entry's CostoFacturaNeto.
    /// </summary>
    public decimal ObtenerCostoFacturaNeto(int idProducto)
    {
        return negocios.FindLast(n => n.IdProducto == idProducto)?.CostoFacturaNeto ?? 0;
    }
    #endregion

    #region Consultas
    /// <summary>
    /// Falls back to clienteConsultado when the rut is not in the loaded list, so a client fetched
    /// on its own is still found; null if neither matches.
    /// </summary>
    public Cliente ObtenerClientePorRut(string rut)
    {
        Cliente c = clientes.Find(x => x.id_rut == rut);
        if (c == null && clienteConsultado != null && clienteConsultado.id_rut == rut) c = clienteConsultado;
        return c;
    }

    /// <summary>
    /// Searches only documentos; purchase invoices in facturasIngresadas are looked up by the next
    /// method, and both give null for an unknown id.
    /// </summary>
    public Documento ObtenerDocumentoPorId(int idDocumento)
    {
        return documentos.Find(d => d.Id == idDocumento);
    }

    public Documento ObtenerFacturaIngresadaPorId(int idDocumento)
    {
        return facturasIngresadas.Find(d => d.Id == idDocumento);
    }

    public Servicio ObtenerServicioPorId(int idServicio)
    {
        return servicios.Find(s => s.Id == idServicio);
    }

    public DescuentoActivoServicioViewModel ObtenerDescuentoServicioParticularPorId(int idDescuento)
    {
        return descuentosServiciosParticular.Find(d => d.IdDescuento == idDescuento);
    }
    #endregion
}
