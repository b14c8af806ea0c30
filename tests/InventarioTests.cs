/*
 * Drives the inventory screens end to end through the test scene: the product catalog with its
 * text, wildcard and document-number searches, the brand and category tree, the supplier list, a
 * product's detail panel with stock per location, and moving stock between two locations. Each
 * test opens a view with escena.Abrir, acts through the same methods or fields the UI uses, and
 * reads back either the rendered rows or the Datos store. After an action that rebuilds rows, the
 * tests call EngineHost.Frame before reading them.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class InventarioTests : Prueba
{
    /// <summary>
    /// Sorts the codes so that assertions compare sets of products and do not depend on the order
    /// the handler lays out its rows.
    /// </summary>
    static string[] Codigos(ProductosHandler h) => Filas<FilaProducto>(h).Select(f => f.CodInterno.text).OrderBy(c => c).ToArray();

    // Elige en un dropdown con buscador la primera opción que contiene el texto
    internal static void Elegir(DropdownControllerWithSearch d, string texto)
    {
        d.searchInput.text = texto;
        d.lista.value = 1;
    }

    [Fact]
    public void Catalogo_ListaBuscaYFiltraPorDocumento()
    {
        escena.Abrir(escena.Productos);
        // The seeded catalog has eight products, and every one is shown when no filter is set.
        Assert.Equal(8, Filas<FilaProducto>(escena.Productos).Count);
        // The category filter lists "Todas" first and then the categories in seed order, not in
        // alphabetical order.
        Assert.Equal(new[] { "Todas", "Filtros", "Encendido", "Lubricantes", "Suspensión" }, Campo<TMPro.TMP_Dropdown>(escena.Productos, "FiltroCategorias").options.Select(o => o.text));
        FilaProducto bujia = Filas<FilaProducto>(escena.Productos).Single(f => f.CodInterno.text == "BUJ-001");
        Assert.Equal(("NGK", "Japón"), (bujia.Marca.text, bujia.Origen.text));
        // Several part numbers for one product are joined into a single label with "; ".
        Assert.Equal("BKR6E; 2756", bujia.NPartes.text);

        // A trailing asterisk means "starts with", so "FIL*" keeps exactly the three FIL codes;
        // pressing Return is what triggers this search.
        Escribir(escena.Productos, "searchCodigo", "FIL*");
        EngineHost.Press(KeyCode.Return);
        EngineHost.Frame();
        Assert.Equal(new[] { "FIL-001", "FIL-002", "FIL-003" }, Codigos(escena.Productos));

        // A document number with letters is rejected with a message rather than being searched.
        Escribir(escena.Productos, "searchNDocumento", "N4512");
        escena.Productos.BuscarPorDocumento();
        Assert.Equal("El número de documento debe ser un valor numérico válido.", Texto(escena.Productos, "OutDocumentoConsultaText"));
        Escribir(escena.Productos, "searchNDocumento", "4512");
        escena.Productos.BuscarPorDocumento();
        EngineHost.Frame();
        // A valid number replaces the list with the products found in the matching documents, here
        // two.
        Assert.Equal("2 producto(s) encontrados en los documentos.", Texto(escena.Productos, "OutDocumentoConsultaText"));
        Assert.Equal(new[] { "FIL-001", "FIL-002" }, Codigos(escena.Productos));
    }

    /// <summary>
    /// Covers each matching mode: prefix, suffix and inner asterisk, a quoted phrase that must
    /// equal a whole value (so "\"filtro\"" finds nothing while the full name does), and a lone
    /// quote that matches nothing. An empty expected string stands for an empty list, since
    /// string.Join of no codes gives "".
    /// </summary>
    [Theory]
    [InlineData("filtro*", "FIL-001,FIL-002,FIL-003")]
    [InlineData("*w712", "FIL-001")]
    [InlineData("bo*ch", "BOB-001,FIL-003")]
    [InlineData("\"filtro aire c2774\"", "FIL-002")]
    [InlineData("\"filtro\"", "")]
    [InlineData("\"alemania\"", "BOB-001,FIL-001,FIL-002,FIL-003")]
    [InlineData("\"", "")]
    public void Busqueda_ComodinesYFraseExacta(string busqueda, string esperados)
    {
        escena.Abrir(escena.Productos);
        Escribir(escena.Productos, "searchInputField", busqueda);
        escena.Productos.EjecutarBusqueda();
        EngineHost.Frame();
        Assert.Equal(esperados, string.Join(",", Codigos(escena.Productos)));
    }

    [Fact]
    public void Clasificaciones_MarcasYCategoriasConSubcategorias()
    {
        escena.Abrir(escena.Clasificaciones);
        // Brands come back in seed order, not sorted.
        escena.Clasificaciones.RecargarMarcas();
        EngineHost.Frame();
        Assert.Equal(new[] { "Mann", "NGK", "Castrol", "Monroe", "Bosch" },
            Filas<ElementoDeTexto>(escena.Clasificaciones.MarcasTransform).Select(e => e.texto.text));
        // Subcategories are rendered as text rows inside their own category panel, so they are
        // read from that panel rather than from the whole view.
        PanelCategoria filtros = Filas<PanelCategoria>(escena.Clasificaciones).Single(p => p.Nombre.text == "Filtros");
        Assert.Equal(new[] { "Aceite", "Aire", "Combustible" }, Filas<ElementoDeTexto>(filtros).Select(e => e.texto.text));
        Assert.Equal(4, Filas<PanelCategoria>(escena.Clasificaciones).Count);
    }

    [Fact]
    public void Clasificaciones_AltaDeCategoriaSubcategoriaYTipoServicioRecarga()
    {
        escena.Abrir(escena.Clasificaciones);
        // An empty category name is rejected by the API call with a message and nothing is added.
        escena.Api.AltaOModificarCategoria(new AltaOModificacionCategoriaViewModel { Nombre = "" });
        Assert.Equal("Nombre requerido", escena.UltimoMensaje);

        // After a successful API call and one frame, the classifications view already shows the
        // new category without an explicit reload.
        escena.Api.AltaOModificarCategoria(new AltaOModificacionCategoriaViewModel { Nombre = "Frenos" });
        EngineHost.Frame();
        Assert.Contains(Filas<PanelCategoria>(escena.Clasificaciones), p => p.Nombre.text == "Frenos");
        // The new category's Id is read back from Datos because the subcategory request links to
        // its parent by Id.
        int id = Datos.categorias.Single(c => c.Nombre == "Frenos").Id;
        escena.Api.AltaOModificarSubcategoria(new AltaOModificacionSubcategoriaViewModel { IdCategoria = id, Nombre = "Pastillas" });
        EngineHost.Frame();
        PanelCategoria frenos = Filas<PanelCategoria>(escena.Clasificaciones).Single(p => p.Nombre.text == "Frenos");
        Assert.Equal("Pastillas", Filas<ElementoDeTexto>(frenos).Single().texto.text);

        // A service type may share a name with a category; it is stored in its own list.
        escena.Api.AltaTipoServicio(new AltaModificarTipoServicioViewModel { TipoServicioNombre = "Frenos" });
        Assert.Contains(Datos.tiposServicios, t => t.TipoServicioNombre == "Frenos");
    }

    [Fact]
    public void Proveedores_ListaConRutYCantidadDeProductos()
    {
        escena.Abrir(escena.Proveedores);
        var filas = Filas<FilaProveedor>(escena.Proveedores);
        Assert.Equal(new[] { "Repuestos Andes S.A.", "Lubricantes Chile S.A." }, filas.Select(f => f.Nombre.text));
        // The first supplier shows a formatted RUT and a count of 5 products.
        Assert.Equal("78345678-8", filas[0].Rut.text);
        Assert.Equal("5", filas[0].CantidadProductos.text);
        Assert.Equal("Activo", filas[1].Estado.text);
    }

    [Fact]
    public void DetalleProducto_StockPorUbicacionYAgregarAlCarro()
    {
        escena.Abrir(escena.PosProductos);
        // Opening the detail from a sale row shows the product panel but keeps the stock-loading
        // sub-panel hidden.
        Filas<FilaProductoVenta>(escena.PosProductos).Single(f => f.CodInterno.text == "FIL-001").VerDetalle();
        EngineHost.Frame();
        Assert.True(escena.Detalle.gameObject.activeSelf);
        Assert.False(escena.Detalle.PanelCargaStock.activeSelf);
        Assert.Equal("Filtro aceite W712", Texto(escena.Detalle, "NombreText"));
        Assert.Equal("06A115561B", Texto(escena.Detalle, "OEM_1Text"));
        // An empty OEM slot is shown as "---".
        Assert.Equal("---", Texto(escena.Detalle, "OEM_3Text"));
        var stock = Filas<FilaStock>(escena.Detalle);
        Assert.Equal(new[] { "Bodega Central:20", "Estante A:6", "Bodega Ñuñoa:8" }, stock.Select(f => f.NombreUbicacion.text + ":" + f.Cantidad.text));
        // Branch stock adds the locations of this branch, 20 + 6 = 26, while global stock also
        // counts Bodega Ñuñoa, 26 + 8 = 34.
        Assert.Equal("26", Texto(escena.Detalle, "StockSucursalText"));
        Assert.Equal("34", Texto(escena.Detalle, "StockGlobalText"));

        // Adding from the detail puts one unit in the cart, so the POS total equals one unit price
        // of 8990.
        escena.Detalle.Agregar();
        Assert.Equal(8990, escena.Pos.TOTAL);
        Filas<FilaProductoVenta>(escena.PosProductos).Single(f => f.CodInterno.text == "ACE-002").Agregar();
        // A product without stock at the selected location is refused with a message and the total
        // stays at 8990.
        Assert.Equal("No hay stock suficiente del producto en la ubicacion seleccionada.", escena.UltimoMensaje);
        Assert.Equal(8990, escena.Pos.TOTAL);
    }

    [Fact]
    public void MoverStock_EntreUbicacionesDeLaSucursal()
    {
        escena.Abrir(escena.Productos);
        // The product must be selected in the catalog first, because the move view works on the
        // currently selected product.
        Filas<FilaProducto>(escena.Productos).Single(f => f.CodInterno.text == "FIL-001").Seleccionar();
        escena.Abrir(escena.Mover);
        MoverStock m = escena.Mover;
        // Stock is requested before the dropdowns are set, and the origin and destination values
        // then show the stock for each chosen location.
        m.SoliciartStock();
        Elegir(Campo<DropdownControllerWithSearch>(m, "Origen_SucursalDropdown"), "Temuco");
        Elegir(Campo<DropdownControllerWithSearch>(m, "Origen_UbicacionesDropdown"), "Bodega Central");
        Elegir(Campo<DropdownControllerWithSearch>(m, "Destino_SucursalDropdown"), "Temuco");
        Elegir(Campo<DropdownControllerWithSearch>(m, "Destino_UbicacionesDropdown"), "Estante A");
        Assert.Equal("20", m.StockOrigen.text);
        Assert.Equal("6", m.StockDestino.text);

        // Sets the quantity, attempts the move and returns the last message, so each call is
        // checked against a single message.
        string Mover(string cantidad)
        {
            Campo<Campo>(m, "CantidadAMover_field").SetInput(cantidad);
            m.IntentarMoverStock();
            return escena.UltimoMensaje;
        }
        // Decimals such as "2,5" and an empty field both fail the integer check. 21 is over the 20
        // available at the origin, and 5 succeeds.
        Assert.Equal("Revisar los siguientes valores :  Debe ingresar el Stock a Mover como numero entero.", Mover("2,5"));
        Assert.Equal("Revisar los siguientes valores :  Debe ingresar el Stock a Mover como numero entero.", Mover(""));
        Assert.Equal("Revisar los siguientes valores :  El Stock a Mover debe ser menor o igual que el Stock Disponible.", Mover("21"));
        Assert.Equal("Operación realizada con éxito", Mover("5"));

        escena.Abrir(escena.Productos);
        Filas<FilaProducto>(escena.Productos).Single(f => f.CodInterno.text == "FIL-001").Seleccionar();
        // Records 1 and 2 are the two locations used above: 20 - 5 = 15 and 6 + 5 = 11.
        Assert.Equal(15, Datos.ObtenerStockPorIdUbicacionStock(1).Cantidad);
        Assert.Equal(11, Datos.ObtenerStockPorIdUbicacionStock(2).Cantidad);
    }
}
