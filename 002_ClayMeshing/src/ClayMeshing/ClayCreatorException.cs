/*
 * Defines two exception types that add no fields or logic and only pass their message, inner
 * exception or serialized data to System.Exception.
 */
namespace ClayMeshing {
using System;
/// <summary>
/// Takes only a message and has no constructor for an inner exception.
/// </summary>
internal class KernelException:Exception
{
public KernelException(string message):base(message)
{
}
}
}
namespace ClayKernel.Ctor {
using System;
using System.Runtime.Serialization;

[Serializable]
internal class ClayCreatorException : Exception {
  public ClayCreatorException() {}

  public ClayCreatorException ( string message ) : base ( message ) {}

  public ClayCreatorException ( string message
                               , Exception innerException
                               )
    : base ( message, innerException ) {}

  /// <summary>
  /// Rebuilds the exception from serialized data, which the Serializable attribute above relies on
  /// during deserialization.
  /// </summary>
  protected ClayCreatorException ( SerializationInfo info
                                  , StreamingContext context
                                  )
    : base ( info, context ) {}
}
}
