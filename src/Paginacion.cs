/*
 * Tracks a one-based current page over a fixed item count and gives the index range that page
 * covers. Page moves are kept between 1 and TotalPaginas.
 */
using UnityEngine;

public class Paginacion
{
    public int ProductosPorPagina { get; set; }
    public int PaginaActual { get; private set; }
    public int TotalProductos { get; private set; }

    /// <summary>
    /// Rounds up so a partial page counts: 25 items at 10 per page gives 2.5, so 3 pages.
    /// </summary>
    public int TotalPaginas => Mathf.CeilToInt((float)TotalProductos / ProductosPorPagina);

    public Paginacion(int totalProductos, int productosPorPagina, int startPage = 1)
    {
        TotalProductos = totalProductos;
        ProductosPorPagina = productosPorPagina;
        PaginaActual = startPage;
    }

    public void SiguientePagina()
    {
        if (PaginaActual < TotalPaginas)
        {
            PaginaActual++;
        }
    }

    public void PaginaAnterior()
    {
        if (PaginaActual > 1)
        {
            PaginaActual--;
        }
    }

    public int ObtenerIndiceInicio()
    {
        return (PaginaActual - 1) * ProductosPorPagina;
    }

    /// <summary>
    /// This is an exclusive end clamped to the item count: page 3 of 25 items at 10 per page spans
    /// 20 up to 25.
    /// </summary>
    public int ObtenerIndiceFinal()
    {
        return Mathf.Min(PaginaActual * ProductosPorPagina, TotalProductos);
    }

    public bool EsPrimeraPagina()
    {
        return PaginaActual == 1;
    }

    public bool EsUltimaPagina()
    {
        return PaginaActual >= TotalPaginas;
    }

    public bool IrAPagina(int pagina)
    {
        if (pagina >= 1 && pagina <= TotalPaginas)
        {
            PaginaActual = pagina;
            return true;
        }
        return false;
    }
}
