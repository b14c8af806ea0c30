/*
 * Origin lookup entry with a parameterless constructor and one that sets both fields.
 */
using System;

[Serializable]
public class Origen
{
    public int Id { get; set; }
    public string Nombre { get; set; } = string.Empty;

    public Origen() { }

    public Origen(int id, string nombre)
    {
        Id = id;
        Nombre = nombre;
    }
}
