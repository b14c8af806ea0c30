/// <summary>
/// Client type codes for Particular, Empresa and Colaborador, with explicit numbers.
/// </summary>
public enum tipo_cliente
{
    Particular = 1003,
    Empresa = 1004,
    Colaborador = 1005
}
