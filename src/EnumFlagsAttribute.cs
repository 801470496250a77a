/*
 * Attribute with no fields or arguments; it only marks the members it is applied to.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute 
{
	public EnumFlagsAttribute() 
	{

	}
}
