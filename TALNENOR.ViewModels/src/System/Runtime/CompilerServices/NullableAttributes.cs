/*
 * Internal attribute classes that nullable reference type annotations are recorded with in
 * metadata, declared here so the assembly can use them without them coming from the framework.
 * NullableContextAttribute gives one default for a whole declaration, NullableAttribute gives
 * flags for a single use of a type, and EmbeddedAttribute marks all three as local to this
 * assembly.
 */
using System;
namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Les noms de style Naming Rule doivent commencer par une majuscule", Justification = "This is a BCL polyfill class")]
	[Microsoft.CodeAnalysis.EmbeddedAttribute]
	internal sealed partial class NullableContextAttribute : Attribute
	{
		/// <summary>
		/// The byte becomes the default nullability for every declaration inside the marked type or
		/// method that does not carry its own NullableAttribute.
		/// </summary>
		public NullableContextAttribute(byte b)
		{
			Flag = b;
		}
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Les noms de style Naming Rule doivent commencer par une majuscule", Justification = "This is a BCL polyfill class")]
	[Microsoft.CodeAnalysis.EmbeddedAttribute]
	internal sealed partial class NullableAttribute : Attribute
	{
		/// <summary>
		/// The single byte form is wrapped into a one-element array, so readers of NullableFlags
		/// handle both constructors the same way.
		/// </summary>
		public NullableAttribute(byte b)
		{
			NullableFlags = new[] { b };
		}

		/// <summary>
		/// The array carries one flag per type position, such as a generic type followed by each of
		/// its type arguments.
		/// </summary>
		public NullableAttribute(byte[] b)
		{
			NullableFlags = b;
		}
	}
}

namespace Microsoft.CodeAnalysis
{
	/// <summary>
	/// Keeps references from other assemblies from binding to these internal copies.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Les noms de style Naming Rule doivent commencer par une majuscule", Justification = "This is a BCL polyfill class")]
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Delegate | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
	[Microsoft.CodeAnalysis.EmbeddedAttribute]
	internal sealed class EmbeddedAttribute : Attribute
	{
	}
}
