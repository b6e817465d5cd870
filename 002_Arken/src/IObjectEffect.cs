/// <summary>
/// A legacy tile effect kept in a preset's saved effect list; its two properties are copied across
/// when a preset is copied.
/// </summary>
public interface IObjectEffect
{
    float GetProperty1();
    float GetProperty2();
    void SetProperty1(float val);
    void SetProperty2(float val);
}
