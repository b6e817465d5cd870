/// <summary>SKELETON: one character of the rich-text model; the shared-classes helper writes it.</summary>
public class DrasavoTextCharacter
{
}
