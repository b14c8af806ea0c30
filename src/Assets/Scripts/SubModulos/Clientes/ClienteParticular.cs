// Alta o modificacion: mismos datos que DatosParticular
public class ClienteParticular : DatosParticular
{
}
