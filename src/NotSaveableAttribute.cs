/*
 * Data-free marker attribute for fields, allowed once and inherited by subclasses.
 */
using System;

[AttributeUsage( AttributeTargets.Field,
                 Inherited=true,
                 AllowMultiple=false )]

public sealed class NotSaveableAttribute : System.Attribute
{
	
	/// Constructor
	public NotSaveableAttribute() {}

}
