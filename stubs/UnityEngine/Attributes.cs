// Stand-in for Unity's HideInInspector and RequireComponent attributes.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Unity's RequireComponent also accepts up to three types; this stub takes only one.
	/// </summary>
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type required;

		public RequireComponent(Type requiredComponent) { required = requiredComponent; }
	}
}
