/// <summary>
/// Declares no members, so Newtonsoft serializes an instance as an empty object.
/// </summary>
public class DescuentoActivoProductoViewModel
{
}
