/*
 * Abstracts reading, writing and removing autostart entries, each keyed by name.
 */
namespace LanlaRo.Setup;

/// <summary>Named autostart values.</summary>
public interface IAutostartStore
{
    string? Get(string name);
    void Set(string name, string value);
    void Remove(string name);
}
