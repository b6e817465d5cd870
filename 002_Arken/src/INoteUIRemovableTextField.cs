/// <summary>
/// A stat block UI whose text sections can remove themselves.
/// </summary>
public interface INoteUIRemovableTextField
{
    void RemoveTextSection(string section, RemovableStatBlockTextSection textField);
}
