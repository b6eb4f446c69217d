/*
 * Marks a module with one integer build number, fixed when the attribute is constructed.
 */
using System;

[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
sealed class BuildNumberAttribute : Attribute
{
	public readonly int BuildNumber;

	public BuildNumberAttribute(int buildNumber)
	{
		BuildNumber = buildNumber;
	}
}
