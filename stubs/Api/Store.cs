// Stand-in for the shop's backend: the in-memory store (loaded from seed.json) and the work behind each route.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Api
{
    public class Falla : Exception { public Falla(string m) : base(m) { } }

    public class Store
    {
        public readonly Datos D;
        int nLista, nItem;
        static DateTime Ahora => DateTime.Now;

        public Store(string seed)
        {
            D = JsonSerializer.Deserialize<Datos>(File.ReadAllText(seed), Backend.Opciones);
            var antes = Backend.Fecha("hoy-30");
            int n = 0;
            foreach (var p in D.Productos.Where(p => p.FechaAlta == default)) p.FechaAlta = p.FechaModificacion = antes;
            foreach (var s in D.Stock)
            {
                s.Id = ++n;
                s.IdSucursal = Ubi(s.IdUbicacionStock).IdSucursal;
                s.CantidadModificada = s.Cantidad;
                s.FechaModificacion = antes;
            }
            foreach (var d in D.Documentos)
            {
                Parte(d, "Emisor", ComoEmpresa(d.RutEmisor ?? D.CasaMatriz));
                Parte(d, "Receptor", ComoEmpresa(d.RutReceptor ?? D.CasaMatriz));
                if (d.IdTipoCliente == 0) d.IdTipoCliente = D.Empresas.Any(e => Igual(e.id_rut, d.RutReceptor)) ? 1004 : 1003;
                if (d.IdVendedor > 0) d.NombreVendedor = Persona(D.Colaboradores.First(c => c.id == d.IdVendedor).rut_persona).nombre_completo;
                foreach (var i in d.ListaItem.Items)
                {
                    i.DescuentoTotal = i.DescuentoUnitario * i.Cantidad;
                    i.ValorTotal = (i.PrecioUnitario - i.DescuentoUnitario) * i.Cantidad;
                }
                d.Total = d.ListaItem.Items.Sum(i => i.ValorTotal);
                d.TotalDescuentos = d.ListaItem.Items.Sum(i => i.DescuentoTotal);
                d.Neto = Math.Round(d.Total / 1.19m);
                d.Iva = d.Total - d.Neto;
                d.ListaItem = Lista(d.ListaItem, 0, d.IdSucursal, d.FechaEmision);
                d.IdListaItem = d.ListaItem.IdListaItem;
            }
            foreach (var p in D.Pagos)
            {
                p.total_Pagado = p.importes.Sum(i => i.Monto);
                p.id_sucursal = CajaDe(p.id_caja).IdSucursal;
                p.id_ListaItem = Doc(p.id_documento).IdListaItem;
                p.id_estado_pago = 2;
            }
            foreach (var r in D.Retiros) r.IdSucursal = CajaDe(r.IdCaja).IdSucursal;
            foreach (var o in D.Ordenes) Completar(o, o.Carro, o.FechaEntrada);
        }

        // Ayudas
        public static int Sig<T>(IEnumerable<T> l, Func<T, int> f) => l.Select(f).DefaultIfEmpty().Max() + 1;
        public static string Rut(string r)
        {
            r = (r ?? "").Replace(".", "").Replace(" ", "").ToUpperInvariant();
            return r.Length > 1 && !r.Contains('-') ? r[..^1] + "-" + r[^1] : r;
        }
        public static bool Igual(string a, string b) => a != null && b != null && Rut(a) == Rut(b);
        public static T Pide<T>(T x, string valor, string campo = "Nombre") => string.IsNullOrWhiteSpace(valor) ? throw new Falla(campo + " requerido") : x;
        public T Buscar<T>(IEnumerable<T> l, Func<T, bool> f, string error) where T : class => l.FirstOrDefault(f) ?? throw new Falla(error);
        // Copia los campos del mismo nombre y tipo; un null no borra lo guardado
        public static void Copiar(object de, object a, params string[] salvo)
        {
            foreach (var f in a.GetType().GetFields())
            {
                var g = de.GetType().GetField(f.Name);
                var v = g != null && !salvo.Contains(f.Name) && f.FieldType.IsAssignableFrom(g.FieldType) ? g.GetValue(de) : null;
                if (v != null) f.SetValue(a, v);
            }
        }
        static bool EnMes(DateTime f, int mes, int anio) => f.Month == (mes > 0 ? mes : Ahora.Month) && f.Year == (anio > 0 ? anio : Ahora.Year);

        public Sucursal Suc(int id) => Buscar(D.Sucursales, s => s.Id == id, "Sucursal no encontrada");
        public Caja CajaDe(int id) => Buscar(D.Cajas, c => c.Id == id, "Caja no encontrada");
        public Documento Doc(int id) => Buscar(D.Documentos, d => d.Id == id, "Documento no encontrado");
        public Producto Prod(int id) => Buscar(D.Productos, p => p.Id == id, "Producto no encontrado");
        public UbicacionStock Ubi(int id) => Buscar(D.Ubicaciones, u => u.Id == id, "Ubicación de stock no encontrada");
        public Orden Ot(int id) => Buscar(D.Ordenes, o => o.Id == id, "Orden de trabajo no encontrada");
        public Persona Persona(string rut) => Buscar(D.Personas, p => Igual(p.rut_persona, rut), "Persona no encontrada");
        public List<T> DeSuc<T>(IEnumerable<T> l, int suc, Func<T, int> f) { Suc(suc); return l.Where(x => f(x) == suc).ToList(); }

        // Altas o modificaciones simples: con Id existente modifica, sin Id agrega con el siguiente
        public T Guardar<T>(List<T> l, T r, string noEncontrado, params string[] salvo) where T : class
        {
            var id = typeof(T).GetField("Id");
            if ((int)id.GetValue(r) > 0)
            {
                var e = Buscar(l, x => id.GetValue(x).Equals(id.GetValue(r)), noEncontrado);
                Copiar(r, e, salvo);
                return e;
            }
            id.SetValue(r, Sig(l, x => (int)id.GetValue(x)));
            l.Add(r);
            return r;
        }

        Empresa ComoEmpresa(string rut)
        {
            var e = D.Empresas.Concat(D.Proveedores.Select(p => p.Empresa)).FirstOrDefault(x => Igual(x.id_rut, rut));
            if (e != null) return e;
            var p = Persona(rut);
            return new Empresa { id_rut = p.rut_persona, razon_social = p.nombre_completo, giro = "", direccion = p.Direccion, contacto = p.Contacto };
        }
        static void Parte(Documento d, string lado, Empresa e)
        {
            void P(string campo, string v) => typeof(Documento).GetField(campo + lado).SetValue(d, v);
            P("Rut", e.id_rut); P("Nombre", e.razon_social); P("Giro", e.giro); P("Direccion", e.direccion.direccion);
            P("Comuna", e.direccion.comuna); P("Ciudad", e.direccion.ciudad); P("Telefono", e.contacto.telefono_principal); P("Email", e.contacto.email);
        }

        ListaItem Lista(ListaItem l, int id, int suc, DateTime fecha)
        {
            l ??= new ListaItem();
            l.Items ??= new List<Item>();
            l.IdListaItem = id > 0 ? id : ++nLista;
            if (l.IdSucursal == 0) l.IdSucursal = suc;
            l.FechaModificacion = fecha;
            nItem = Math.Max(nItem, l.Items.Select(i => i.Id).DefaultIfEmpty().Max());
            foreach (var i in l.Items.Where(i => i.Id == 0)) i.Id = ++nItem;
            return l;
        }

        // Documentos
        public List<Documento> Docs(int suc, Func<Documento, bool> f) => DeSuc(D.Documentos, suc, d => d.IdSucursal).Where(f).ToList();
        // Documentos de venta: factura, boleta y voucher (no cotizaciones ni facturas de compra)
        public static bool Venta(Documento d) => d.IdTipoDocumento is 1 or 2 or 5;
        int Numero(int tipo, int suc) => Sig(D.Documentos.Where(d => d.IdTipoDocumento == tipo && d.IdSucursal == suc), d => d.NumeroDocumento);

        public Documento GuardarDocumento(DocReq r, bool compra)
        {
            Suc(r.IdSucursal);
            var d = r.Id > 0 ? Doc(r.Id) : new Documento { FechaEmision = Ahora };
            if (compra && r.Id > 0 && d.IdTipoDocumento != 7) throw new Falla("La factura de compra ya tiene su stock cargado");
            int tipo = d.IdTipoDocumento, suc = d.IdSucursal;
            Copiar(r, d, "Id", "NumeroDocumento", "FechaEmision", "IdListaItem", "ListaItem");
            if (compra)
            {
                d.IdTipoDocumento = 7;
                d.NumeroDocumento = r.NumeroDocumento > 0 ? r.NumeroDocumento : Numero(7, d.IdSucursal);
                if (r.FechaActual != default) d.FechaEmision = r.FechaActual;
            }
            else if (d.Id == 0 || tipo != d.IdTipoDocumento || suc != d.IdSucursal) d.NumeroDocumento = Numero(d.IdTipoDocumento, d.IdSucursal);
            if (d.Id > 0 && tipo != d.IdTipoDocumento) d.FechaEmision = Ahora; // p. ej. cotización convertida en voucher
            d.ListaItem = Lista(r.ListaItem ?? d.ListaItem, d.IdListaItem, d.IdSucursal, Ahora);
            d.IdListaItem = d.ListaItem.IdListaItem;
            if (d.Id == 0)
            {
                d.Id = Sig(D.Documentos, x => x.Id);
                D.Documentos.Add(d);
            }
            return d;
        }

        public Documento Pagar(DocReq r)
        {
            var d = Doc(r.IdDocumento);
            var c = CajaDe(r.IdCaja);
            if (r.IdTipoDocumento != 1 && r.IdTipoDocumento != 2) throw new Falla("El pago debe emitir una factura o una boleta");
            if (D.Pagos.Any(p => p.id_documento == d.Id)) throw new Falla("El documento ya tiene un pago registrado");
            if (r.Importes.Count == 0 || r.Importes.Any(i => i.IdTipoPago < 1 || i.IdTipoPago > 6 || i.Monto <= 0)) throw new Falla("Importes de pago no válidos");
            d.NumeroDocumento = Numero(r.IdTipoDocumento, d.IdSucursal);
            d.IdTipoDocumento = r.IdTipoDocumento;
            d.IdTipoAfecto = r.IdTipoAfecto;
            D.Pagos.Add(new Pago
            {
                id = Sig(D.Pagos, p => p.id), id_documento = d.Id, id_colaborador = r.IdColaborador, id_sucursal = c.IdSucursal, id_caja = c.Id,
                id_ListaItem = d.IdListaItem, id_estado_pago = r.IdEstadoPago, fecha_modificacion = Ahora, comentario = r.PagoComentarios,
                total_Pagado = r.TotalPagado > 0 ? r.TotalPagado : r.Importes.Sum(i => i.Monto), importes = r.Importes
            });
            return d;
        }

        // Stock: el último registro de cada (producto, ubicación) es el stock vigente
        public List<Stock> Ultimos() => D.Stock.GroupBy(s => (s.IdProducto, s.IdUbicacionStock)).Select(g => g.Last()).ToList();
        Stock Ultimo(int p, int u) => D.Stock.LastOrDefault(s => s.IdProducto == p && s.IdUbicacionStock == u);

        // Cada movimiento trae IdProducto, IdUbicacionStock y Cantidad como delta; todo o nada
        public List<Stock> Aplicar(List<Stock> movs)
        {
            foreach (var g in movs.GroupBy(m => (m.IdProducto, m.IdUbicacionStock)))
            {
                var p = Prod(g.Key.IdProducto);
                var u = Ubi(g.Key.IdUbicacionStock);
                if ((Ultimo(p.Id, u.Id)?.Cantidad ?? 0) + g.Sum(m => m.Cantidad) < 0) throw new Falla($"Stock insuficiente de {p.NombreCorto} en {u.NombreUbicacion}");
            }
            return movs.Select(m =>
            {
                var a = Ultimo(m.IdProducto, m.IdUbicacionStock);
                var s = new Stock
                {
                    Id = Sig(D.Stock, x => x.Id), IdProducto = m.IdProducto, IdUbicacionStock = m.IdUbicacionStock, IdSucursal = Ubi(m.IdUbicacionStock).IdSucursal,
                    CantidadAnterior = a?.Cantidad ?? 0, CantidadModificada = m.Cantidad, Cantidad = (a?.Cantidad ?? 0) + m.Cantidad,
                    StockCritico = a?.StockCritico ?? 0, IdTipoOperacion = m.IdTipoOperacion, FechaModificacion = Ahora, IdDocumento = m.IdDocumento
                };
                D.Stock.Add(s);
                return s;
            }).ToList();
        }

        public List<Stock> Mover(int origen, int destino, List<Mover> productos)
        {
            if (origen == destino) throw new Falla("El origen debe ser diferente del destino");
            if (productos.Count == 0 || productos.Any(p => p.Cantidad <= 0)) throw new Falla("La cantidad a mover debe ser mayor que 0");
            return Aplicar(productos.SelectMany(p => new[]
            {
                new Stock { IdProducto = p.IdProducto, IdUbicacionStock = origen, Cantidad = -p.Cantidad, IdTipoOperacion = 3 },
                new Stock { IdProducto = p.IdProducto, IdUbicacionStock = destino, Cantidad = p.Cantidad, IdTipoOperacion = 3 }
            }).ToList());
        }

        // Aumentar: factura de compra (7) suma cada ítem en su ubicación y pasa a 8. Actualizar: descuenta los productos del documento.
        public object StockPorDocumento(int id, bool aumentar)
        {
            var d = Doc(id);
            if (aumentar && d.IdTipoDocumento != 7) throw new Falla("El documento no es una factura de compra con stock pendiente");
            var items = d.ListaItem.Items.Where(i => aumentar || i.IdTipoItem == 1).ToList();
            if (items.Any(i => !(i.Codigo > 0) || !(i.IdUbicacionStock > 0))) throw new Falla("Cada ítem debe tener producto y ubicación");
            Aplicar(items.Select(i => new Stock { IdProducto = i.Codigo.Value, IdUbicacionStock = i.IdUbicacionStock.Value, Cantidad = aumentar ? i.Cantidad : -i.Cantidad, IdTipoOperacion = aumentar ? 1 : 2, IdDocumento = d.Id }).ToList());
            if (aumentar) d.IdTipoDocumento = 8;
            return Backend.Msj(d, "Stock actualizado con éxito");
        }

        // Productos a la venta con precio del último negocio y stock de la sucursal
        public Negocio UltimoNegocio(int p, int suc) => D.Negocios.Where(n => n.IdProducto == p && n.IdSucursal == suc).OrderBy(n => n.FechaRegistro).ThenBy(n => n.Id).LastOrDefault();

        public List<JsonObject> ProductosNegocio(int suc)
        {
            var s = Suc(suc);
            var ubis = D.Ubicaciones.Where(u => u.IdSucursal == suc).OrderBy(u => u.NombreUbicacion == "TRANSITO").ToList();
            var stock = Ultimos();
            return D.Productos.Where(p => p.Estado).Select(p =>
            {
                var st = stock.Where(x => x.IdProducto == p.Id && x.IdSucursal == suc).OrderByDescending(x => x.Cantidad).ToList();
                var u = st.Count > 0 ? Ubi(st[0].IdUbicacionStock) : ubis.FirstOrDefault();
                var n = UltimoNegocio(p.Id, suc);
                var o = Backend.Nodo(p);
                o["precio"] = (long)(n?.PrecioFinal ?? 0);
                o["totalStock"] = st.Sum(x => x.Cantidad);
                o["idUbicacionStock"] = u?.Id;
                o["nombreUbicacion"] = u?.NombreUbicacion;
                o["nombreSucursal"] = s.Nombre;
                o["permiteDescuentos"] = n?.PermiteDescuentos ?? true;
                return o;
            }).ToList();
        }

        public List<Negocio> UltimosNegocios(int suc, List<int> productos)
        {
            Suc(suc);
            return productos.Select(p => UltimoNegocio(p, suc)).Where(n => n != null).ToList();
        }

        public List<Negocio> CargarNegocios(List<Negocio> l)
        {
            foreach (var n in l) { Prod(n.IdProducto); Suc(n.IdSucursal); }
            foreach (var n in l)
            {
                n.Id = Sig(D.Negocios, x => x.Id);
                n.FechaRegistro = Ahora;
                D.Negocios.Add(n);
            }
            return l;
        }

        // Pagos y reportes
        static JsonObject Medios(IEnumerable<Pago> ps)
        {
            long S(int t) => (long)ps.SelectMany(p => p.importes).Where(i => i.IdTipoPago == t).Sum(i => i.Monto);
            return new JsonObject
            {
                ["efectivo"] = S(1), ["tarjetaDebito"] = S(2), ["tarjetaCredito"] = S(3),
                ["transferenciaBancaria"] = S(4), ["cheque"] = S(5), ["cuentaCorriente"] = S(6)
            };
        }

        public List<JsonObject> PagosDia(int caja, DateTime fecha)
        {
            CajaDe(caja);
            return D.Pagos.Where(p => p.id_caja == caja && p.fecha_modificacion.Date == fecha.Date).Select(p =>
            {
                var o = Medios(new[] { p });
                o["fechaHoraPago"] = Backend.Iso(p.fecha_modificacion);
                o["totalPagado"] = (long)p.total_Pagado;
                o["idDocumento"] = p.id_documento;
                o["idSucursal"] = p.id_sucursal;
                o["idColaborador"] = p.id_colaborador;
                o["numerosComprobante"] = string.Join(", ", p.importes.Select(i => i.NumeroComprobante).Where(c => !string.IsNullOrEmpty(c)));
                return o;
            }).ToList();
        }

        public List<JsonObject> Totales(int suc, int mes, int anio, int caja)
        {
            Suc(suc);
            if (caja > 0) CajaDe(caja);
            return D.Pagos.Where(p => p.id_sucursal == suc && (caja == 0 || p.id_caja == caja) && EnMes(p.fecha_modificacion, mes, anio))
                .GroupBy(p => p.fecha_modificacion.Date).OrderBy(g => g.Key).Select(g =>
                {
                    var o = Medios(g);
                    o["fecha"] = Backend.Iso(g.Key);
                    o["totalRecaudado"] = (long)g.Sum(p => p.total_Pagado);
                    return o;
                }).ToList();
        }

        public List<Retiro> Retiros(int suc, int caja, Func<DateTime, bool> f)
        {
            if (suc > 0) Suc(suc);
            if (caja > 0) CajaDe(caja);
            return D.Retiros.Where(r => (suc == 0 || r.IdSucursal == suc) && (caja == 0 || r.IdCaja == caja) && f(r.Fecha)).ToList();
        }
        public List<Retiro> RetirosMes(Consulta q, int caja) => Retiros(q.IdSucursal, caja, f => EnMes(f, q.Mes, q.Anio));

        // Clientes y personas (ruts guardados como 12345678-9)
        public object DatosPersona(string rut)
        {
            var p = Persona(rut);
            return new
            {
                id_rut = p.rut_persona, nombre = p.nombre_completo, p.fecha_nacimiento, p.Direccion.direccion, p.Direccion.comuna, p.Direccion.ciudad,
                p.Contacto.telefono_principal, p.Contacto.telefono_secundario, p.Contacto.email
            };
        }

        public object DatosEmpresa(string rut)
        {
            var e = D.Empresas.Concat(D.Proveedores.Select(p => p.Empresa)).FirstOrDefault(x => Igual(x.id_rut, rut)) ?? throw new Falla("Empresa no encontrada");
            return new
            {
                e.id_rut, e.razon_social, e.giro, e.direccion.direccion, e.direccion.comuna, e.direccion.ciudad,
                e.contacto.telefono_principal, e.contacto.telefono_secundario, e.contacto.email
            };
        }

        // Busca la clave (sin mayúsculas) arriba y luego en los objetos anidados (direccion, contacto)
        static string Txt(JsonNode n, params string[] claves)
        {
            if (n is not JsonObject o) return null;
            foreach (var k in claves)
                foreach (var p in o)
                    if (p.Value is JsonValue v && string.Equals(p.Key, k, StringComparison.OrdinalIgnoreCase)) return v.ToString();
            return o.Select(p => Txt(p.Value, claves)).FirstOrDefault(s => s != null);
        }

        public Cliente AltaCliente(JsonObject b, bool empresa)
        {
            var rut = Txt(b, "rut_empresa", "id_rut", "rut_persona", "rut");
            rut = Rut(Pide(rut, rut, "Rut"));
            var nombre = Txt(b, "razon_social", "nombre_completo", "nombre");
            var dir = new Direccion { direccion = Txt(b, "direccion"), comuna = Txt(b, "comuna"), ciudad = Txt(b, "ciudad") };
            var con = new Contacto { telefono_principal = Txt(b, "telefono_principal"), telefono_secundario = Txt(b, "telefono_secundario"), email = Txt(b, "email") };
            if (empresa)
            {
                var e = D.Empresas.FirstOrDefault(x => x.id_rut == rut);
                if (e == null) D.Empresas.Add(e = new Empresa { id_rut = rut });
                e.razon_social = nombre ?? e.razon_social;
                e.giro = Txt(b, "giro") ?? e.giro;
                e.direccion = dir;
                e.contacto = con;
            }
            else
            {
                var p = D.Personas.FirstOrDefault(x => x.rut_persona == rut);
                if (p == null) D.Personas.Add(p = new Persona { rut_persona = rut });
                p.nombre_completo = nombre ?? p.nombre_completo;
                p.fecha_nacimiento = Txt(b, "fecha_nacimiento") ?? p.fecha_nacimiento;
                p.Direccion = dir;
                p.Contacto = con;
            }
            var c = D.Clientes.FirstOrDefault(x => x.id_rut == rut);
            if (c == null) D.Clientes.Add(c = new Cliente { id = Sig(D.Clientes, x => x.id), id_rut = rut, fecha_alta = Ahora.ToString("yyyy-MM-dd") });
            c.id_tipoCliente = empresa ? 1004 : 1003;
            c.nombre = nombre ?? c.nombre;
            c.email = con.email;
            c.telefono_principal = con.telefono_principal;
            return c;
        }

        public List<JsonObject> Colaboradores() => D.Colaboradores.Select(c =>
        {
            var o = Backend.Nodo(c);
            o["persona"] = Backend.Nodo(Persona(c.rut_persona));
            o["cargo"] = Backend.Nodo(D.Cargos.First(x => x.id == c.id_cargo));
            o["sucursal"] = Backend.Nodo(Suc(c.id_sucursal));
            return o;
        }).ToList();

        // Servicios y categorías
        Servicio ValidarServicio(Servicio r)
        {
            Pide(r, r.Nombre);
            Suc(r.IdSucursal);
            Buscar(D.TiposServicio, t => t.Id == r.IdTipoServicio, "Tipo de servicio no encontrado");
            if (r.Id > 0) Buscar(D.Servicios, x => x.Id == r.Id, "Servicio no encontrado");
            r.BonificacionTotal ??= 0;
            return r;
        }

        public Servicio GuardarServicio(Servicio r) => Guardar(D.Servicios, ValidarServicio(r), "Servicio no encontrado");

        // Se validan todas las filas antes de guardar la primera
        public List<Servicio> CargarServicios(List<Servicio> l)
        {
            for (int i = 0; i < l.Count; i++)
            {
                try { ValidarServicio(l[i]); }
                catch (Falla e) { throw new Falla($"Fila {i + 1}: {e.Message}. No se guardó ningún servicio"); }
            }
            return l.Select(r => Guardar(D.Servicios, r, "Servicio no encontrado")).ToList();
        }

        public Subcategoria GuardarSub(Subcategoria r)
        {
            Pide(r, r.Nombre);
            var c = Buscar(D.Categorias, x => x.Id == r.IdCategoria, "Categoría no encontrada");
            var subs = D.Categorias.SelectMany(x => x.Subcategorias).ToList();
            if (r.Id > 0) D.Categorias.ForEach(x => x.Subcategorias.Remove(Buscar(subs, s => s.Id == r.Id, "Subcategoría no encontrada")));
            else r.Id = Sig(subs, s => s.Id);
            c.Subcategorias.Add(r);
            return r;
        }

        // Vehículos y órdenes de trabajo
        public Vehiculo GuardarVehiculo(Vehiculo r)
        {
            r.Patente = Pide(r.Patente, r.Patente, "Patente").Trim().ToUpperInvariant();
            var v = D.Vehiculos.FirstOrDefault(x => r.Id > 0 ? x.Id == r.Id : x.Patente == r.Patente);
            if (r.Id > 0 && v == null) throw new Falla("Vehículo no encontrado");
            if (v == null) return Guardar(D.Vehiculos, r, "");
            Copiar(r, v, "Id");
            return v;
        }

        void Completar(Orden o, ListaItem carro, DateTime fecha)
        {
            if (o.IdVehiculo > 0) Copiar(Buscar(D.Vehiculos, v => v.Id == o.IdVehiculo, "Vehículo no encontrado"), o, "Id");
            o.Carro = Lista(carro, o.IdListaItem, o.IdSucursal, fecha);
            o.IdListaItem = o.Carro.IdListaItem;
            o.FechaModificacion = fecha;
            foreach (var s in o.OperadoresServicios)
            {
                if (s.Id == 0) s.Id = Sig(D.Ordenes.Append(o).SelectMany(x => x.OperadoresServicios), x => x.Id);
                s.IdOT = o.Id;
                if (string.IsNullOrEmpty(s.NombreServicio)) s.NombreServicio = D.Servicios.FirstOrDefault(x => x.Id == s.IdServicio)?.Nombre;
            }
        }

        public Orden GuardarOrden(Orden r)
        {
            Suc(r.IdSucursal);
            var o = r.Id > 0 ? Ot(r.Id) : null;
            if (o == null)
            {
                o = r;
                o.NumeroOrden = Sig(D.Ordenes.Where(x => x.IdSucursal == r.IdSucursal), x => x.NumeroOrden);
                if (o.FechaEntrada == default) o.FechaEntrada = Ahora;
            }
            else
            {
                if (r.FechaEntrada == default) r.FechaEntrada = o.FechaEntrada;
                Copiar(r, o, "Id", "NumeroOrden", "IdListaItem", "Carro");
            }
            Completar(o, r.Carro, Ahora);
            if (o.Id == 0)
            {
                o.Id = Sig(D.Ordenes, x => x.Id);
                o.OperadoresServicios.ForEach(s => s.IdOT = o.Id);
                D.Ordenes.Add(o);
            }
            return o;
        }

        public List<Orden> Ordenes(int suc, int dias) => DeSuc(D.Ordenes, suc, o => o.IdSucursal).Where(o => dias == 0 || o.FechaEntrada.Date > Ahora.Date.AddDays(-dias)).ToList();

        public List<OperadorServicio> ServiciosOperador(int id)
        {
            Buscar(D.Colaboradores, c => c.id == id, "Operador no encontrado");
            return D.Ordenes.SelectMany(o => o.OperadoresServicios).Where(s => s.IdOperador == id).ToList();
        }
    }
}
