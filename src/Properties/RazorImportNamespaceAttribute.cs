/*
 * Declares an assembly-level attribute that may be applied more than once, each use storing one
 * namespace name passed to its constructor and exposed read-only.
 */
using System;
using System.Reflection;
using System.Runtime.Versioning;
using System.Windows;


namespace BririRia.Properties
{
    [AttributeUsage (AttributeTargets.Assembly, AllowMultiple=true)]
	public sealed class RazorImportNamespaceAttribute : Attribute
	{
		public RazorImportNamespaceAttribute (
			[NotNull] string name)
		{
			Name = name;
		}
		
		[NotNull]
		public string Name {
			get;
			private set;
		}
	}
}
