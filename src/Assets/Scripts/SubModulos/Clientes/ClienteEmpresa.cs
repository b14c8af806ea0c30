// Alta o modificacion: mismos datos que Empresa
public class ClienteEmpresa : Empresa
{
}
