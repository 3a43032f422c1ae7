/// <summary>
/// Key-text pair whose ToString returns Text, so list controls display only the text.
/// </summary>
internal sealed class LabeledText
{
    public string Key;
    public string Text;

    public override string ToString()
    {
        return Text;
    }
}
