// Stand-in for the CAD host's API (Autodesk.Revit.Exceptions): the exception kinds the host throws.
namespace Autodesk.Revit.Exceptions;

public class ApplicationException : System.ApplicationException
{
    public ApplicationException() { }
    public ApplicationException(string message) : base(message) { }
}

public class ArgumentException : ApplicationException
{
    public ArgumentException() { }
    public ArgumentException(string message) : base(message) { }
}

public class ArgumentNullException : ArgumentException
{
    public ArgumentNullException(string message) : base(message) { }
}

public class InvalidOperationException : ApplicationException
{
    public InvalidOperationException() { }
    public InvalidOperationException(string message) : base(message) { }
}

public class ModificationOutsideTransactionException : InvalidOperationException
{
    public ModificationOutsideTransactionException(string message) : base(message) { }
}

public class InvalidObjectException : InvalidOperationException
{
    public InvalidObjectException(string message) : base(message) { }
}

public class OperationCanceledException : ApplicationException
{
    public OperationCanceledException() { }
    public OperationCanceledException(string message) : base(message) { }
}
