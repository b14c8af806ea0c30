// Stand-in for the shop's backend: its records and request bodies (fields named after the JSON keys the client reads).
namespace Api
{
    public class Direccion { public string direccion, comuna, ciudad; }
    public class Contacto { public string telefono_principal, telefono_secundario, email; }
    public class Plaza { public int Id; public string NombrePlaza; }
    public class Sucursal { public int Id; public string Nombre; public Direccion Direccion = new(); public Contacto Contacto = new(); public Plaza Plaza = new(); }
    public class Empresa { public string id_rut, razon_social, giro; public Direccion direccion = new(); public Contacto contacto = new(); }
    public class Persona { public string rut_persona, nombre_completo, fecha_nacimiento; public int id_direccion, id_contacto; public Contacto Contacto = new(); public Direccion Direccion = new(); }
    public class Cliente
    {
        public int id, id_credito, id_tipoCliente, id_direccion, id_contacto;
        public string id_rut, nombre, fecha_alta, fecha_baja = "", email, telefono_principal;
        public bool estado = true, posee_credito;
    }
    public class Cargo { public int id; public string cargo; }
    public class Permisos { public int id; public bool permiso_1, permiso_2, permiso_3, permiso_4, permiso_5; }
    public class Colaborador
    {
        public int id, id_cargo, id_permisos, id_sucursal;
        public string rut_persona, password = "";
        public DateTime fecha_alta;
        public DateTime? fecha_baja;
        public bool estado = true;
        public Permisos permisos = new();
    }
    public class Caja { public int Id, IdSucursal; public string NombreCaja; }
    public class Subcategoria { public int Id, IdCategoria; public string Nombre; }
    public class Categoria { public int Id; public string Nombre; public List<Subcategoria> Subcategorias = new(); }
    public class Nombrado { public int Id; public string Nombre; }
    public class Medida { public int Id; public string UnidadMedida; }
    public class UbicacionStock { public int Id, IdSucursal; public string NombreUbicacion; public bool Estado = true; }
    public class Producto
    {
        public int Id, IdMarca, IdOrigen, IdCategoria, IdSubcategoria;
        public string CodigoInterno, CodigoProveedor, CodigoReferencia, NombreCorto, DescripcionProducto, Medida;
        public DateTime FechaAlta, FechaModificacion;
        public bool Estado = true;
        public List<string> Oems = new(), NumerosParte = new();
    }
    public class Stock
    {
        public int Id, IdUbicacionStock, IdProducto, IdSucursal, Cantidad, CantidadModificada, IdTipoOperacion, CantidadAnterior, StockCritico;
        public DateTime FechaModificacion;
        public int? IdDocumento;
    }
    public class Negocio
    {
        public int Id, IdProducto, IdSucursal;
        public decimal Flete, LeyRep, OtrosCostos, CostoFacturaNeto, CostoTotal, Neto, Iva, PrecioFinal;
        public float? FletePorcentaje, LeyRepPorcentaje, VariacionPorcentaje, Margen, CreditoPorcentaje;
        public DateTime FechaRegistro;
        public bool PermiteDescuentos = true;
    }
    public class TipoServicio { public int Id; public string TipoServicioNombre; }
    public class Servicio
    {
        public int Id, IdSucursal, IdTipoServicio;
        public string Nombre, Descripcion;
        public decimal Precio;
        public int? Minutos;
        public float? BonificacionPorcentaje;
        public decimal? BonificacionValor, BonificacionTotal;
    }
    public class Descuento
    {
        public int IdDescuento, IdSucursal;
        public int? IdServicio, IdProducto;
        public string NombreDescuento;
        public float PorcentajeDescuento;
        public DateTime FechaModificacion;
        public bool Estado = true;
    }
    public class Proveedor { public int Id; public Empresa Empresa = new(); public List<int> IdProductosProveedor = new(); public bool Estado = true; }
    public class Item
    {
        public int Id, IdTipoItem, Cantidad;
        public int? Codigo, IdUbicacionStock;
        public string CodigoInterno = "", Descripcion = "";
        public decimal PrecioUnitario, DescuentoUnitario, DescuentoTotal, ValorTotal;
        public bool Estado = true;
    }
    public class ListaItem { public int IdListaItem, IdSucursal; public string Comentario; public DateTime FechaModificacion; public bool Estado = true; public List<Item> Items = new(); }
    public class Documento
    {
        public int Id, NumeroDocumento, IdListaItem, IdTipoDocumento, IdSucursal, IdTipoCliente;
        public int? IdVendedor, IdTipoAfecto, IdTipoPago;
        public string RutEmisor, NombreEmisor, RutReceptor, NombreReceptor, GiroEmisor, GiroReceptor, ComunaEmisor, ComunaReceptor,
            CiudadEmisor, CiudadReceptor, DireccionEmisor, DireccionReceptor, EmailEmisor, EmailReceptor, TelefonoEmisor, TelefonoReceptor,
            NombreVendedor, Comentarios;
        public decimal TotalDescuentos, Neto, Iva, Total;
        public DateTime FechaEmision;
        public DateTime? FechaVencimiento;
        public ListaItem ListaItem = new();
    }
    public class Importe { public int IdTipoPago; public decimal Monto; public string NumeroComprobante; }
    public class Pago
    {
        public int id, id_documento, id_colaborador, id_sucursal, id_caja, id_ListaItem, id_estado_pago;
        public DateTime fecha_modificacion;
        public decimal total_Pagado;
        public string comentario;
        public List<Importe> importes = new();
    }
    public class Retiro { public int Id, IdCaja, IdSucursal; public decimal Monto; public DateTime Fecha; public string Comentario, Receptor; }
    public class Vehiculo
    {
        public int Id;
        public string Patente, Marca, Version, Modelo, Motor, Chassis, Color, Faire, Faceite, Fcabina, Fcomb, Trasera, Delantera;
        public int? Kilometraje, KilometrajeSalida, ProximoServicio;
        public short? Year;
    }
    public class OperadorServicio
    {
        public int Id, IdOT, IdServicio, IdEstadoServicio;
        public int? IdOperador;
        public string NombreServicio;
        public decimal ValorServicio;
        public DateTime? Fecha;
    }
    public class Orden
    {
        public int Id, IdCliente, IdVehiculo, IdEstadoOT, IdListaItem, IdSupervisor, IdSucursal, TiempoEstimado, NumeroOrden, IdTipoCliente, Kilometraje, KilometrajeSalida;
        public DateTime FechaEntrada, FechaModificacion;
        public DateTime? FechaSalida;
        public string Comentario, ComentarioSalida, RutCliente, Solicitante,
            Patente, Marca, Version, Modelo, Motor, Chassis, Color, Faire, Faceite, Fcabina, Fcomb, Trasera, Delantera;
        public decimal ValorServicios;
        public int? NumeroDocumento, ProximoServicio;
        public short? Year;
        public ListaItem Carro = new();
        public List<OperadorServicio> OperadoresServicios = new();
    }

    // Lo que carga seed.json
    public class Datos
    {
        public string CasaMatriz;
        public List<Empresa> Empresas = new();
        public List<Sucursal> Sucursales = new();
        public List<Caja> Cajas = new();
        public List<Cargo> Cargos = new();
        public List<Persona> Personas = new();
        public List<Colaborador> Colaboradores = new();
        public List<Cliente> Clientes = new();
        public List<Categoria> Categorias = new();
        public List<Nombrado> Marcas = new(), Origenes = new();
        public List<Medida> Medidas = new();
        public List<UbicacionStock> Ubicaciones = new();
        public List<Producto> Productos = new();
        public List<Stock> Stock = new();
        public List<Negocio> Negocios = new();
        public List<TipoServicio> TiposServicio = new();
        public List<Servicio> Servicios = new();
        public List<Descuento> Descuentos = new();
        public List<Proveedor> Proveedores = new();
        public List<Documento> Documentos = new();
        public List<Pago> Pagos = new();
        public List<Retiro> Retiros = new();
        public List<Vehiculo> Vehiculos = new();
        public List<Orden> Ordenes = new();
    }

    // Cuerpos de las consultas simples: cada ruta lee solo lo suyo
    public class Consulta
    {
        public int Id, IdSucursal, IdCaja, IdDocumento, IdOrdenTrabajo, IdOperario, IdVehiculo, IdTipoDocumento, NumeroDocumento,
            IdProducto, IdServicio, IdDescuento, Mes, Anio;
        public DateTime Fecha;
        public string Rut, Patente;
        public List<int> IdProductos = new();
    }

    // AltaOModificacionDocumentoViewModel, FacturaCompraViewModel y PagoViewModel
    public class DocReq : Documento
    {
        public DateTime FechaActual;
        public string PagoComentarios;
        public decimal TotalPagado;
        public List<Importe> Importes = new();
        public int IdCaja, IdColaborador, IdEstadoPago, IdDocumento;
    }

    // MoverStockViewModel y MoverStockMultipleViewModel (Productos: IdProducto, Cantidad)
    public class Mover
    {
        public int IdProducto, IdUbicacionStockOrigen, IdUbicacionStockDestino, Cantidad;
        public List<Mover> Productos = new();
    }
}
