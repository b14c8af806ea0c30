/// <summary>
/// Pairs a dropdown option's display text with its integer id.
/// </summary>
public class DropdownOption
{
    public string Text { get; set; }
    public int Id { get; set; }

    public DropdownOption(string text, int id)
    {
        Text = text;
        Id = id;
    }
}
