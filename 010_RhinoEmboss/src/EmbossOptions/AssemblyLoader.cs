/*
 * Loads a companion assembly stored as an encoded resource inside this assembly. The static
 * constructor registers both resolve handlers, then asks for an assembly named after this one plus
 * '&'. OnAssemblyResolve answers that request by decoding the resource of the same name and
 * loading its bytes. OnResourceResolve then returns that assembly for any resource name it lists.
 * Calling the empty EnsureLoaded forces the static constructor to run.
 */
using System.IO;
using System.Reflection;
using System;

namespace EmbossOptions
{
  class AssemblyLoader
  {
    private static readonly Assembly _embossPlugInAssembly;

    static AssemblyLoader()
    {
      // The handlers go in first because the Load below is answered by OnAssemblyResolve.
      AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler( OnResourceResolve );
      AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler( OnAssemblyResolve );
      Assembly executing = Assembly.GetExecutingAssembly();
      string expectedCoreAssembly = AssemblyFileNameShortName( executing );
      _embossPlugInAssembly = Assembly.Load( expectedCoreAssembly );
    }

    internal static void EnsureLoaded()
    {
    }

    private static Assembly OnAssemblyResolve( object sender, ResolveEventArgs args )
    {
      Assembly executingAssembly = Assembly.GetExecutingAssembly();
      String requestedAssemblyShortName = AssemblyFileNameShortName( executingAssembly );
      if ( args.Name.StartsWith( requestedAssemblyShortName ) )
      {
        Stream stream = executingAssembly.GetManifestResourceStream( requestedAssemblyShortName );
        byte[] aryBytes = ResourceDecoder.ReadResource( 97, stream );
        Assembly assemblyFromResourceStream = Assembly.Load( aryBytes );
        return assemblyFromResourceStream;
      }
      return null;
    }

    private static string AssemblyFileNameShortName( Assembly assembly )
    {
      string fullName = assembly.FullName;
      int charIndexFirstComma = fullName.IndexOf( ',' );
      if ( charIndexFirstComma >= 0 )
      {
        fullName = fullName.Substring( 0, charIndexFirstComma );
      }
      return fullName + '&';
    }

    private static Assembly OnResourceResolve( object sender, ResolveEventArgs args )
    {
      if ( _embossPlugInAssembly != null )
      {
        String[] resourceNames = _embossPlugInAssembly.GetManifestResourceNames();
        foreach ( String resourceName in resourceNames )
        {
          if ( resourceName == args.Name )
          {
            return _embossPlugInAssembly;
          }
        }
        return null;
      }
      return _embossPlugInAssembly;
    }
  }
}
