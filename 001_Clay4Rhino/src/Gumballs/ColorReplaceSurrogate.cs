/*
 * Swaps System.Drawing.Color for Clay4Rhino.App.ColorReplace while data-contract serialization
 * runs, and swaps it back afterwards. GetDataContractType tells the serializer to expect a
 * ColorReplace wherever a Color is declared, and GetObjectToSerialize supplies the matching
 * instance. GetDeserializedObject then turns each ColorReplace read back into a Color. These three
 * members have to stay in step, so a type mapped in one direction must also be converted in the
 * other.
 */
#pragma warning disable 1591

namespace Gumballs
{
	using System;
	using System.Reflection;
	using System.Text;
	using System.CodeDom;
	using System.Collections.ObjectModel;
	
	
	/// <summary>
	///Color surrogate to avoid Clay to inject any full library dependency in Clay objects data
	///</summary>
	internal class ColorReplaceSurrogate : System.Runtime.Serialization.IDataContractSurrogate
	{
		
		public ColorReplaceSurrogate()
		{
		}
		
		object System.Runtime.Serialization.IDataContractSurrogate.GetCustomDataToExport(System.Type clrType, System.Type dataContractType)
		{
			throw new System.NotImplementedException(StringTable.GetString(17795));
		}
		
		object System.Runtime.Serialization.IDataContractSurrogate.GetCustomDataToExport(System.Reflection.MemberInfo memberInfo, System.Type dataContractType)
		{
			throw new System.NotImplementedException(StringTable.GetString(17795));
		}
		
		System.Type System.Runtime.Serialization.IDataContractSurrogate.GetDataContractType(System.Type type)
		{
			// The test is exact type equality, so every other type, Color fields included or not,
			// goes on to the serializer unchanged.
			if ((type == typeof(System.Drawing.Color)))
			{
				return typeof(Clay4Rhino.App.ColorReplace);
			}
			return type;
		}
		
		object System.Runtime.Serialization.IDataContractSurrogate.GetDeserializedObject(object obj, System.Type targetType)
		{
			// The check uses the runtime type of the object that was read, not targetType. So it
			// converts a ColorReplace back to a Color whatever member it lands in.
			if ((obj.GetType() == typeof(Clay4Rhino.App.ColorReplace)))
			{
				return Clay4Rhino.App.ColorReplace.ToDrawingColor(((Clay4Rhino.App.ColorReplace)(obj)));
			}
			return obj;
		}
		
		void System.Runtime.Serialization.IDataContractSurrogate.GetKnownCustomDataTypes(System.Collections.ObjectModel.Collection<System.Type> customDataTypes)
		{
			throw new System.NotImplementedException(StringTable.GetString(17795));
		}
		
		object System.Runtime.Serialization.IDataContractSurrogate.GetObjectToSerialize(object obj, System.Type targetType)
		{
			// A Color arrives boxed. The `is` test unboxes it, and a new ColorReplace is built
			// from its value. Any other object is returned as it is.
			if ((obj is System.Drawing.Color))
			{
				return new Clay4Rhino.App.ColorReplace(((System.Drawing.Color)(obj)));
			}
			return obj;
		}
		
		System.Type System.Runtime.Serialization.IDataContractSurrogate.GetReferencedTypeOnImport(string typeName, string typeNamespace, object customData)
		{
			throw new System.NotImplementedException(StringTable.GetString(17795));
		}
		
		System.CodeDom.CodeTypeDeclaration System.Runtime.Serialization.IDataContractSurrogate.ProcessImportedType(System.CodeDom.CodeTypeDeclaration typeDeclaration, System.CodeDom.CodeCompileUnit compileUnit)
		{
			throw new System.NotImplementedException(StringTable.GetString(17795));
		}
	}
}
#pragma warning restore 1591
