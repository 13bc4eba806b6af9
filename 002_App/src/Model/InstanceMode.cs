/*
 * Defines two instance modes, Shared and Unique.
 */
namespace Model;

public enum InstanceMode {
    /// <summary>
    /// Being zero, Shared is the default value of InstanceMode.
    /// </summary>
    Shared = 0,
    Unique = 1
}
