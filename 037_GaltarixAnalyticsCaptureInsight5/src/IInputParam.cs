/*
 * Defines a named input parameter with string, bool and int readings, plus validation.
 */
namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
    public interface IInputParam
    {
        string Name { get; }

        string Value { get; }

        bool Validate();

        bool ValueBool { get; }

        int ValueInt { get; }
    }

    /// <summary>
    /// Parameterless check that reports its outcome as a bool.
    /// </summary>
    public delegate bool DoValidateDelegate();
}
