/*
 * Data-free marker attribute, allowed once per class or struct and inherited by subclasses.
 */
using System;

[AttributeUsage( AttributeTargets.Class | AttributeTargets.Struct,
                 Inherited=true,
                 AllowMultiple=false )]

public sealed class MissionRecordAttribute : System.Attribute
{
	
	/// Constructor
	public MissionRecordAttribute() {}

}
