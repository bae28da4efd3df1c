// Stand-in for the maker's IXVANORRhino library (its Rhino side, not in the first commit): the
// socket client that links the plug-in to the maker's desktop application. Plain: it never
// connects, so it is never connected and sends nothing.
using System;
using IXVANOR.Product;

namespace IXVANORRhino.Network
{
  public abstract class ClientSocket : IDisposable
  {
    protected ClientSocket(IxvanorProductWithKernel product)
    {
    }

    /// <summary>The settings the plug-in sends to the application.</summary>
    protected abstract string GetElementsSettings();

    /// <summary>Would listen for the account's messages.</summary>
    public void SetListeners(string accountId, string accessToken) { }

    public bool IsConnected() => false;

    /// <summary>Would ask the application to open the plug-in's project.</summary>
    public void OpenClayooProject() { }

    public void Dispose() { }
  }
}
