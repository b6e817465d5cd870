/// <summary>SKELETON: the rich-text model; the shared-classes helper writes it.</summary>
public class DrasavoTextString
{
}
