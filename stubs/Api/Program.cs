// Stand-in for the shop's backend: builds the in-memory API (dotnet run --project stubs/Api -- --urls http://127.0.0.1:5080).
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Api
{
    public class Program
    {
        public static void Main(string[] args) => Backend.Construir(args).Run();
    }

    public record Respuesta(bool success, string error, string mensaje, object objetoGenerico);

    public static class Backend
    {
        public static readonly JsonSerializerOptions Opciones = Ajustar(new JsonSerializerOptions(JsonSerializerDefaults.Web));

        // Cada Construir trae su propio Store recién leído de seed.json
        public static WebApplication Construir(string[] args)
        {
            var b = WebApplication.CreateBuilder(args);
            b.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
            b.Services.ConfigureHttpJsonOptions(o => Ajustar(o.SerializerOptions));
            b.Services.Configure<RouteHandlerOptions>(o => o.ThrowOnBadRequest = true);
            var app = b.Build();
            app.Use(async (c, next) =>
            {
                try { await next(c); }
                catch (Exception e)
                {
                    var m = e is Falla ? e.Message : "Solicitud no válida: " + e.Message;
                    c.Response.StatusCode = 200;
                    await c.Response.WriteAsJsonAsync(new Respuesta(false, m, m, null));
                }
            });
            Rutas.Mapear(app, new Store(Path.Combine(AppContext.BaseDirectory, "seed.json")));
            return app;
        }

        // Claves camelCase, campos públicos, dinero en pesos enteros, fechas sin zona; null se lee 0 (o null si el campo admite null)
        static JsonSerializerOptions Ajustar(JsonSerializerOptions o)
        {
            o.IncludeFields = true;
            Par(o, s => (int)decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture), (w, v) => w.WriteNumberValue(v));
            Par(o, s => decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture), (w, v) => w.WriteNumberValue((long)Math.Round(v, MidpointRounding.AwayFromZero)));
            Par(o, Fecha, (w, v) => w.WriteStringValue(Iso(v)));
            return o;
        }

        static void Par<T>(JsonSerializerOptions o, Func<string, T> leer, Action<Utf8JsonWriter, T> escribir) where T : struct
        {
            o.Converters.Add(new Conv<T>(leer, escribir, true));
            o.Converters.Add(new Conv<T?>(s => leer(s), (w, v) => escribir(w, v.Value), false));
        }

        class Conv<T>(Func<string, T> leer, Action<Utf8JsonWriter, T> escribir, bool nulo) : JsonConverter<T>
        {
            public override bool HandleNull => nulo;
            public override T Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o)
            {
                var s = r.TokenType == JsonTokenType.String ? r.GetString() : Encoding.UTF8.GetString(r.ValueSpan);
                return r.TokenType == JsonTokenType.Null || s == "" ? default : leer(s);
            }
            public override void Write(Utf8JsonWriter w, T v, JsonSerializerOptions o) => escribir(w, v);
        }

        public static string Iso(DateTime f) => f.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

        // Fechas del seed relativas a hoy: "hoy", "hoy-3", "hoy-3 10:30"; nunca antes del día 1 del mes actual
        public static DateTime Fecha(string s)
        {
            if (!s.StartsWith("hoy")) return DateTime.Parse(s, CultureInfo.InvariantCulture);
            var p = s[3..].Split(' ');
            var d = DateTime.Today.AddDays(p[0] == "" ? 0 : int.Parse(p[0]));
            var inicio = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            return (d < inicio ? inicio : d) + (p.Length > 1 ? TimeSpan.Parse(p[1]) : new TimeSpan(9, 0, 0));
        }

        public static JsonObject Nodo(object o) => JsonSerializer.SerializeToNode(o, o.GetType(), Opciones).AsObject();

        public static Respuesta Msj(object o, string m) => new(true, "", m, o);

        public static Respuesta Ok(Store s, Func<object> f)
        {
            lock (s)
            {
                var r = f();
                if (r is System.Collections.IEnumerable l && r is not JsonNode) r = l.Cast<object>().ToList();
                return r as Respuesta ?? Msj(r, "Operación realizada con éxito");
            }
        }

        // Planilla .xlsx mínima: una hoja con la fila de encabezados de la carga masiva de servicios
        public static byte[] Plantilla()
        {
            const string P = "http://schemas.openxmlformats.org/package/2006/relationships", R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships",
                S = "http://schemas.openxmlformats.org/spreadsheetml/2006/main", X = "application/vnd.openxmlformats-officedocument.spreadsheetml.";
            var cols = new[] { "Nombre", "Descripcion", "Precio", "IdTipoServicio", "Minutos", "BonificacionPorcentaje", "BonificacionValor" };
            var ms = new MemoryStream();
            using (var z = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                void E(string n, string x)
                {
                    using var w = new StreamWriter(z.CreateEntry(n).Open());
                    w.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + x);
                }
                E("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
                    + $"<Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"{X}sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"{X}worksheet+xml\"/></Types>");
                E("_rels/.rels", $"<Relationships xmlns=\"{P}\"><Relationship Id=\"rId1\" Type=\"{R}/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                E("xl/workbook.xml", $"<workbook xmlns=\"{S}\" xmlns:r=\"{R}\"><sheets><sheet name=\"Servicios\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
                E("xl/_rels/workbook.xml.rels", $"<Relationships xmlns=\"{P}\"><Relationship Id=\"rId1\" Type=\"{R}/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
                E("xl/worksheets/sheet1.xml", $"<worksheet xmlns=\"{S}\"><sheetData><row r=\"1\">"
                    + string.Concat(cols.Select((c, i) => $"<c r=\"{(char)('A' + i)}1\" t=\"inlineStr\"><is><t>{c}</t></is></c>")) + "</row></sheetData></worksheet>");
            }
            return ms.ToArray();
        }
    }
}
